using System;

namespace VelveTia.Logging.Layout
{
    /// <summary>
    /// 系统变量
    /// </summary>
    public class SysVariable
    {
        /// <summary>
        /// 当前日志记录时间
        /// </summary>
        internal string LongDate = DateTime.Now.ToString();

        /// <summary>
        /// 当前日志记录时间（精细到天）
        /// </summary>
        internal string ShortDate = DateTime.Now.ToString("yyyy-MM-dd");

        /// <summary>
        /// 当前年份
        /// </summary>
        internal string Year = DateTime.Now.Year.ToString();

        /// <summary>
        /// 当前月份
        /// </summary>
        internal string Month = DateTime.Now.Month.ToString();

        /// <summary>
        /// 当期日期
        /// </summary>
        internal string Day = DateTime.Now.Day.ToString();

        /// <summary>
        /// 当前小时
        /// </summary>
        internal string Hour = DateTime.Now.Hour.ToString();

        /// <summary>
        /// 当前分钟
        /// </summary>
        internal string Minute = DateTime.Now.Minute.ToString();

        /// <summary>
        /// 当前秒数
        /// </summary>
        internal string Second = DateTime.Now.Second.ToString();

        /// <summary>
        /// GUID随机值
        /// </summary>
        internal string Guid = System.Guid.NewGuid().ToString();

        /// <summary>
        /// 换行
        /// </summary>
        internal string NewLine = Environment.NewLine;

        /// <summary>
        /// 当前日志组件运行目录
        /// </summary>
        internal string BaseDir = Environment.CurrentDirectory;

        /// <summary>
        /// 当前系统登录用户
        /// </summary>
        internal string CurrentSysUser = Environment.UserName;

        /// <summary>
        /// 当前进程内存占用，单位Byte
        /// </summary>
        internal string MemorySize = Environment.WorkingSet.ToString("N0");

        /// <summary>
        /// 当前计算机的处理器数
        /// </summary>
        internal string ProcessorCount = Environment.ProcessorCount.ToString();

        /// <summary>
        /// 当前线程ID
        /// </summary>
        internal string CurrentThreadID = (System.Threading.Thread.CurrentThread.ManagedThreadId).ToString();

        /// <summary>
        /// 当前进程ID
        /// </summary>
        internal string CurrentProcessID = System.Diagnostics.Process.GetCurrentProcess().Id.ToString();
    }
}
