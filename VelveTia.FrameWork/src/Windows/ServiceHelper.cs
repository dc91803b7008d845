using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace VelveTia.FrameWork.Windows
{
    /// <summary>
    /// Windows Service Helper
    /// </summary>
    public class ServiceHelper
    {
        #region 常量定义

        const Int32 MAXIMUM_ALLOWED = 0x02000000;

        #endregion

        #region 声明Win32函数
        /// <summary>
        /// 获得当前桌面的窗口句柄
        /// </summary>
        /// <returns>当前桌面的窗口句柄</returns>
        [DllImport("user32.dll")]
        private static extern int GetDesktopWindow();

        /// <summary>
        /// 过程窗口站
        /// </summary>
        /// <returns></returns>
        [DllImport("user32.dll")]
        private static extern IntPtr GetProcessWindowStation();

        /// <summary>
        /// 获取当前线程的ID
        /// </summary>
        /// <returns>当前线程的ID</returns>
        [DllImport("kernel32")]
        private static extern IntPtr GetCurrentThreadId();

        /// <summary>
        /// 获取线程桌面的信息
        /// </summary>
        /// <param name="dwThread">线程ID</param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        private static extern IntPtr GetThreadDesktop(IntPtr dwThread);

        /// <summary>
        /// 打开窗口工作站
        /// </summary>
        /// <param name="lpszWinSta">工作站</param>
        /// <param name="fInherit">值</param>
        /// <param name="dwDesiredAccess">权限</param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        private static extern IntPtr OpenWindowStation(string lpszWinSta, bool fInherit, Int32 dwDesiredAccess);

        /// <summary>
        /// OpenDesktop 返回指定桌上的句炳．该桌面属于调用进程使用的电脑桌的
        /// </summary>
        /// <param name="lpszDesktop">桌面名字</param>
        /// <param name="dwFlags">默认 0</param>
        /// <param name="fInherit">TRUE压栈句柄。               b. FALSE不压栈句柄</param>
        /// <param name="dwDesiredAccess">one or more access - mask值,以确定窗口的享有权</param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        private static extern IntPtr OpenDesktop(string lpszDesktop, uint dwFlags, bool fInherit,
                                                uint dwDesiredAccess);

        /// <summary>
        /// CloseDesktop 关闭一打开的桌面，释放保护在一个 hde 中的系统资源
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        private static extern IntPtr CloseDesktop(IntPtr p);

        /// <summary>
        /// RpcImpersonateClient 为一RPC服务器应用程序提供了一简便方法
        /// 当RPC服务调用为另一线程去履行客户身份或一匿名的调用者时
        /// 它允许该线程传递一线程令牌给本体。
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        [DllImport("rpcrt4.dll", SetLastError = true)]
        private static extern IntPtr RpcImpersonateClient(int i);

        /// <summary>
        /// 恢复 RPC服务调用的线程所采用的客户身份
        /// </summary>
        /// <returns>如执行成功则为零。否则会出现一个错误 RPC_S_NO_CONTEXT_AVAILABLE</returns>
        [DllImport("rpcrt4.dll", SetLastError = true)]
        private static extern IntPtr RpcRevertToSelf();

        /// <summary>
        /// 将呼叫线程的桌面和指定的桌面联接
        /// </summary>
        /// <param name="hDesktop">Handle to the desktop to assign to the calling thread. 
        /// This handle must have been created by the CreateDesktop or OpenDesktop function </param>
        /// <returns>如果函数执行成功，返回值为非零。
        /// 如果函数执行失败，返回值为零。
        /// 要得到完整的错误信息，请调用GetLastError函数.</returns>
        [DllImport("user32.dll")]
        private static extern IntPtr SetThreadDesktop(IntPtr hDesktop);

        /// <summary>
        /// Assigns the specified window station to the calling process. 
        /// This enables the process to open and access objects contained 
        /// in the window station.
        /// </summary>
        /// <param name="hWinSta">A handle to the window station to be associated 
        /// with the calling process. The window station
        /// must belong to the current session.
        ///  A handle returned by the CreateWindowStation or OpenWindowStation function. 
        /// The handle must have been created or opened with the WINSTA_CREATEDESKTOP access right. 
        /// Otherwise, the function fails.
        /// The handle is valid only in the context of the current process; 
        /// it cannot be used by other processes.</param>
        /// <returns>Returns TRUE if the function succeeds, or FALSE bOtherwise.</returns>
        [DllImport("user32.dll")]
        private static extern IntPtr SetProcessWindowStation(IntPtr hWinSta);

        /// <summary>
        /// 关闭窗口工作站
        /// </summary>
        /// <param name="hWinSta">工作站句柄</param>
        /// <returns>=FALSE关闭不成功 !=FALSE关闭成功</returns>
        [DllImport("user32.dll")]
        private static extern IntPtr CloseWindowStation(IntPtr hWinSta);
        #endregion

        #region 显示窗体的方法
        /// <summary>
        /// 显示窗体
        /// </summary>
        /// <param name="form"></param>
        public static void ShowForm(object form)
        {
            //初始化窗体类型
            Form frm = (Form)form;

            //获得当前桌面的窗口句柄
            GetDesktopWindow();

            //获得当前过程窗口站
            IntPtr WINSTA_WINSTA0 = GetProcessWindowStation();

            //获取当前线程的ID，则G_H_OLD_DESKTOP_THREAD为当前线程的ID
            IntPtr G_H_OLD_DESKTOP_THREAD = GetCurrentThreadId();

            //获取线程桌面的信息，则H_OLD_DESKTOP=线程桌面
            IntPtr H_OLD_DESKTOP = GetThreadDesktop(G_H_OLD_DESKTOP_THREAD);

            //打开一个窗口工作站
            IntPtr G_H_WINSTA_SHELL = OpenWindowStation("WinSta0", false, ServiceHelper.MAXIMUM_ALLOWED);

            //打开失败
            if (G_H_WINSTA_SHELL == (IntPtr)0)
            {
                RpcRevertToSelf();
                return;
            }

            //将指定的窗体工作站指定与调用过程
            SetProcessWindowStation(G_H_WINSTA_SHELL);

            //返回指定桌上的句炳．该桌面属于调用进程使用的电脑桌的
            IntPtr h = OpenDesktop("Default", 0, false, ServiceHelper.MAXIMUM_ALLOWED);

            //恢复客户身份
            RpcRevertToSelf();

            //打开桌面失败则还原工作站
            if (h == IntPtr.Zero)
            {
                SetProcessWindowStation(WINSTA_WINSTA0);
                CloseWindowStation(G_H_WINSTA_SHELL);
                return;
            }

            //将当前线程关联到默认桌面
            SetThreadDesktop(h);
            //运行窗体
            Application.Run(frm);

            SetThreadDesktop(H_OLD_DESKTOP);
            SetProcessWindowStation(WINSTA_WINSTA0);
            CloseDesktop(h);
            CloseWindowStation(G_H_WINSTA_SHELL);
        }
        #endregion
    }
}
