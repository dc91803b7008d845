/*
 * Checks the INI file helpers, ServiceHelper.ShowForm and the debug console that logging's
 * GlobalInit opens. The INI tests write, overwrite, read and delete keys, then compare the whole
 * file text. The path-from-settings test runs in its own program, whose appSettings point
 * INIConfigPath into that program's folder. The form and console tests also run in a separate
 * program through Isolated.Run and hand their results back as strings.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using VelveTia.FrameWork.Config;
using VelveTia.FrameWork.Windows;
using VelveTia.Logging;
using VelveTia.Logging.Tool;
using Xunit;

namespace VelveTia.Tests.Windows
{
    /// <summary>
    /// The parts that call Windows through DllImport, running on the stand-ins of stubs/native
    /// (LD_LIBRARY_PATH) and, for the form, Mono's WinForms on the Xvfb display.
    /// </summary>
    public class WindowsApiTests
    {
        [Fact]
        public void IniConfigWritesReadsAndDeletesInAPlainIniFile()
        {
            // A fresh file name per run, so runs never share an INI file.
            string file = Path.Combine(Path.GetTempPath(), "velvetia-" + Guid.NewGuid().ToString("N") + ".ini");

            INIConfig.WriteINI("Db", "Host", "127.0.0.1", file);
            INIConfig.WriteINI("Db", "Port", "3306", file);
            INIConfig.WriteINI("App", "Name", "Back end", file);
            // Writing an existing key replaces its value in place; the file text checked below
            // holds Host only once.
            INIConfig.WriteINI("Db", "Host", "localhost", file);
            Assert.Equal("localhost", INIConfig.GetINI("Db", "Host", file));
            Assert.Equal("Back end", INIConfig.GetINI("App", "Name", file));
            // A missing key reads as an empty string, and so does a deleted one.
            Assert.Equal("", INIConfig.GetINI("Db", "Missing", file));
            Assert.True(INIConfig.DeleteINI("Db", "Port", file));
            Assert.Equal("", INIConfig.GetINI("Db", "Port", file));

            Assert.Equal("[Db]\nHost=localhost\n[App]\nName=Back end\n", File.ReadAllText(file));
            // a null key: the section's key names (the first, through a StringBuilder), and deleting the whole section
            Assert.Equal("Host", INIConfig.GetINI("Db", null, file));
            // A null key removes the whole section, leaving only [App].
            Assert.True(INIConfig.DeleteINI("Db", null, file));
            Assert.Equal("[App]\nName=Back end\n", File.ReadAllText(file));
            // With no path argument in this test's program, GetINI throws ApplicationException.
            Assert.Throws<ApplicationException>(() => INIConfig.GetINI("Db", "Host"));
        }

        [Fact]
        public void IniConfigWithoutAPathUsesTheIniConfigPathSetting()
        {
            string dir = Isolated.NewProgram("program.exe.config", "<configuration><appSettings><add key=\"INIConfigPath\" value=\"$DIR/app.ini\" /></appSettings></configuration>");
            // The program folder is known only after NewProgram returns, so $DIR is replaced
            // afterwards with the real path.
            File.WriteAllText(Path.Combine(dir, "program.exe.config"), File.ReadAllText(Path.Combine(dir, "program.exe.config")).Replace("$DIR", dir));

            object seen = Isolated.Run(dir, () =>
            {
                INIConfig.WriteINI("Site", "Title", "hello");
                INIConfig.WriteINI("Site", "Gone", "x");
                INIConfig.DeleteINI("Site", "Gone");
                Isolated.Result(INIConfig.GetINI("Site", "Title"));
            });

            Assert.Equal("hello", seen);
            Assert.Equal("[Site]\nTitle=hello\n", File.ReadAllText(Path.Combine(dir, "app.ini")));
        }

        [Fact]
        public void ShowFormShowsTheFormAndReturnsWhenItCloses()
        {
            object seen = Isolated.Run(Isolated.NewProgram(), () =>
            {
                Form form = new Form { Text = "VelveTia" };
                bool shown = false;
                // The handler records whether the form was visible when shown and closes it at
                // once, so ShowForm can only return after that close.
                form.Shown += (sender, e) => { shown = form.Visible; form.Close(); };

                ServiceHelper.ShowForm(form);

                // IsDisposed being true shows the form was disposed once it closed.
                Isolated.Result(shown + ":" + form.IsDisposed);
            });

            Assert.Equal("True:True", seen);
        }

        /// <summary>
        /// Returns a zero handle while the process has no console window.
        /// </summary>
        [DllImport("kernel32")]
        private static extern IntPtr GetConsoleWindow();

        [Fact]
        public void StartDebugConsoleMakesTheConsoleThroughGlobalInit()
        {
            string dir = Isolated.NewProgram("VelveTia.Logging.config",
                "<VelveTia.Logging><Global AutoReload=\"false\" StartDebugConsole=\"true\" /><Targets /><Loggers /></VelveTia.Logging>");

            object seen = Isolated.Run(dir, () =>
            {
                IntPtr before = GetConsoleWindow();
                LoggerGlobal.GlobalInit();
                Isolated.Result(before + ":" + GetConsoleWindow() + ":" + DebugConsole.CreateConsole());
            });

            string[] handles = ((string)seen).Split(':');
            // No console before GlobalInit, one after it, and CreateConsole then gives back that
            // same handle.
            Assert.Equal("0", handles[0]);
            Assert.NotEqual("0", handles[1]);
            Assert.Equal(handles[1], handles[2]);
        }
    }
}
