using System;

namespace VelveTia.Logging
{
    /// <summary>
    /// 用来解析日志级别的类
    /// </summary>
    public static class LogLevel
    {
        #region 信息级别定义

        /// <summary>
        /// 捕获所有日志信息
        /// </summary>
        public const string All = "All";
        /// <summary>
        /// 捕获跟踪信息
        /// </summary>
        public const string Trace = "Trace";
        /// <summary>
        /// 捕获调试信息
        /// </summary>
        public const string Debug = "Debug";
        /// <summary>
        /// 捕获信息级别
        /// </summary>
        public const string Info = "Info";
        /// <summary>
        /// 捕获警告信息
        /// </summary>
        public const string Warn = "Warn";
        /// <summary>
        /// 捕获错误信息
        /// </summary>
        public const string Error = "Error";
        /// <summary>
        /// 捕获致命信息
        /// </summary>
        public const string Fatal = "Fatal";

        /// <summary>
        /// 信息级别数组
        /// </summary>
        public static string[] levels = new string[] { All, Trace, Debug, Info, Warn, Error, Fatal };

        /// <summary>
        /// 得到指定的日志级别
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        public static string GetLevel(string level)
        {
            for (int i = 0; i < levels.Length; i++)
            {
                if (levels[i].ToLower() == level.ToLower())
                {
                    return levels[i];
                }
            }
            return String.Empty;
        }

        #endregion
    }
}
