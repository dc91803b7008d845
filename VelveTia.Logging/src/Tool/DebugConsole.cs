/*
 * Finds the process's console window through kernel32, allocating a console first when none
 * exists, and exposes its handle through an instance's Hwnd or the static CreateConsole.
 */
using System;

namespace VelveTia.Logging.Tool
{
	public class DebugConsole
	{
		[System.Runtime.InteropServices.DllImport("kernel32")]
		private static extern IntPtr GetConsoleWindow();

		[System.Runtime.InteropServices.DllImport("kernel32")]
		private static extern bool AllocConsole();

		public static IntPtr CreateConsole()
		{
			DebugConsole debug = new DebugConsole();

			return debug.Hwnd;
		}

		public IntPtr Hwnd { get; private set; }

		public DebugConsole()
		{
			Initialize();
		}

		public void Initialize()
		{
			Hwnd = GetConsoleWindow();
			
			// If the handle was not zero, a Console exists
			// Else Allocate a Console and get handle.
			if(Hwnd == IntPtr.Zero)
			{
				AllocConsole();
				// If AllocConsole failed, this lookup still yields zero, so Hwnd stays
				// IntPtr.Zero.
				Hwnd = GetConsoleWindow();
			}
		}
	}
}
