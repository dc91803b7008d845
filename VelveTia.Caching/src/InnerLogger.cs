/*
 * Appends timestamped, level-tagged lines to one log file for the caching component and writes
 * nothing until InnerLogPath is set; Info, Warn and Error differ only in the level label.
 */
using System;
using System.IO;
using System.Text;

namespace VelveTia.Caching
{
    /// <summary>
    /// 缓存组件的内部日志
    /// </summary>
    internal static class InnerLogger
    {
        private static object LockObj = new object();

        /// <summary>
        /// 内部日志的目录，设置后才写日志
        /// </summary>
        internal static string InnerLogPath { get; set; }

        internal static void Info(string customerInfo)
        {
            WriteLog("Info", customerInfo);
        }

        internal static void Warn(string customerInfo)
        {
            WriteLog("Warn", customerInfo);
        }

        internal static void Error(string customerInfo)
        {
            WriteLog("Error", customerInfo);
        }

        private static void WriteLog(string level, string customerInfo)
        {
            // Any failure, such as an unwritable path, is swallowed so that logging never breaks
            // the cache call that triggered it.
            try
            {
                if (!string.IsNullOrEmpty(InnerLogPath))
                {
                    // The lock serializes appends from concurrent threads; the directory is
                    // created when needed and the file is reopened in append mode for each line.
                    lock (LockObj)
                    {
                        Directory.CreateDirectory(InnerLogPath);
                        using (StreamWriter fs = new StreamWriter(Path.Combine(InnerLogPath, "VelveTia.Caching.log"), true, Encoding.Default))
                        {
                            fs.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffff") + " [" + level + "] " + customerInfo);
                        }
                    }
                }
            }
            catch { }
        }
    }
}
