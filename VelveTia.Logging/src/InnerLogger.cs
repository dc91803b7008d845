/*
 * Writes the library's own diagnostic lines to a single file, with one method per level that all
 * lead into WriteLog. InitFileInfo must run first, because nothing is written while FileName is
 * empty. WriteLog creates the directory if needed, rolls the file over at 500 MB and appends a
 * timestamped line, all under one static lock. It swallows every exception, so callers never see a
 * logging failure.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using VelveTia.Logging.Counter;
using VelveTia.Logging.Config;

namespace VelveTia.Logging
{
    /// <summary>
    /// 一定要注意该全静态类的使用效率问题！尽量避免频繁触发该类方法写日志！
    /// </summary>
    internal static class InnerLogger
    {
        /// <summary>
        /// A single lock for the whole process covers the size check, the rename and the write.
        /// </summary>
        private static object LockObj_InnerFileMove = new object();
        /// <summary>
        /// 文件名
        /// </summary>
        internal static string FileName { get; set; }
        /// <summary>
        /// 基于路径初始化文件信息
        /// </summary>
        internal static void InitFileInfo(string filePath)
        {
            string fileName = "VelveTia.Logging.log";
            // The path and the file name are joined with a backslash, so a path of logs gives
            // logs\VelveTia.Logging.log.
            FileName = filePath + "\\" + fileName;
        }
        /// <summary>
        /// Trace
        /// </summary>
        internal static void Trace(string CustomerInfo)
        {
            WriteLog("Trace", CustomerInfo);
        }

        /// <summary>
        /// Debug
        /// </summary>
        internal static void Debug(string CustomerInfo)
        {
            WriteLog("Debug", CustomerInfo);
        }

        /// <summary>
        /// Info
        /// </summary>
        internal static void Info(string CustomerInfo)
        {
            WriteLog("Info", CustomerInfo);
        }

        /// <summary>
        /// Error
        /// </summary>
        internal static void Error(string CustomerInfo)
        {
            WriteLog("Error", CustomerInfo);
        }

        /// <summary>
        /// Warn
        /// </summary>
        internal static void Warn(string CustomerInfo)
        {
            WriteLog("Warn", CustomerInfo);
        }

        /// <summary>
        /// Fatal
        /// </summary>
        internal static void Fatal(string CustomerInfo)
        {
            WriteLog("Fatal", CustomerInfo);
        }

        /// <summary>
        /// 写日志
        /// </summary>
        private static void WriteLog(string level, string customerInfo)
        {
            try
            {
                // A bare file name with no directory is placed under the application base
                // directory, and a name whose directory does not exist gets that directory
                // created.
                if (!string.IsNullOrEmpty(FileName))
                {
                    //是否有指定文件夹；如果没有指定目录则使用应用程序基目录
                    if (string.IsNullOrEmpty(Path.GetDirectoryName(FileName)))
                    {
                        //使用当前应用程序域的基目录
                        FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName);
                    }
                    else if (!Directory.Exists(Path.GetDirectoryName(FileName)))
                    {
                        //不存在则新建文件夹
                        Directory.CreateDirectory(Path.GetDirectoryName(FileName));
                    }
                    //文件操作 移动操作非常耗时；注意循环频繁触发效率问题
                    lock (LockObj_InnerFileMove)
                    {
                        // When the file does not exist yet, reading Length throws; this empty
                        // catch swallows the error, and the StreamWriter below then creates the
                        // file.
                        try
                        {
                            //查看文件大小
                            FileInfo fi = new FileInfo(FileName);
                            // 500 * 1024 * 1024 is 524,288,000 bytes. At or past that size, the
                            // file is renamed with a timestamp before its extension, such as
                            // VelveTia.Logging-<stamp>.log, and an empty file takes its place.
                            if (fi.Length >= 500 * 1024 * 1024)
                            {
                                //创建文件
                                string tempStrOld = fi.FullName.Substring(0, fi.FullName.Length - fi.Extension.Length);
                                tempStrOld = tempStrOld + "-" + DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss-ffff") + fi.Extension;
                                fi = null;
                                // 移动文件
                                File.Move(FileName, tempStrOld);
                                File.Create(FileName).Dispose();
                            }
                        }
                        catch { }
                        //写入也在锁内，并发写入时不会因文件被占用而丢失
                        using (StreamWriter fs = new StreamWriter(FileName, true, Encoding.Default))
                        {
                            // Each line holds the timestamp, then the level in brackets, then the
                            // message, for example <time> [Info] text.
                            string text = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffff");
                            text += " ";
                            text += "[" + level + "]";
                            text += " ";
                            text += customerInfo;
                            fs.WriteLine(text);
                        }
                    }
                }
            }
            catch { }
        }
    }
}
