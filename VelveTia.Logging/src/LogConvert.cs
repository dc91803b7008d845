/*
 * Wraps an exception into one of the library's record types, each of which captures its data at
 * construction, and builds a date-based file path.
 */
namespace VelveTia.Logging
{
    using System;
    using System.Web.Configuration;
    using VelveTia.Logging.Config;
    using VelveTia.Logging.Entity;
    using VelveTia.Logging.Layout;
    using VelveTia.Logging.Target;

    /// <summary>
    /// Log转换器
    /// </summary>
    public static class LogConvert
    {
        /// <summary>
        /// 转换Web异常
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static WebExEntity ParseWebEx(Exception ex)
        {
            return new WebExEntity(ex);
        }

        /// <summary>
        /// 转换复杂异常
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static ComplexExEntity ParseComplexEx(Exception ex)
        {
            return new ComplexExEntity(ex);
        }

        /// <summary>
        /// 转换简单异常
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static SimpleExEntity ParseSimpleEx(Exception ex)
        {
            return new SimpleExEntity(ex);
        }

        public static string ParseFullDatePath(string startPath, string fileName)
        {
            // Parts are joined with backslashes and month and day are not zero-padded: start
            // "D:\Logs" with file "a.log" on the third day of the twelfth month gives
            // "D:\Logs\<year>\12\3\a.log".
            return startPath + "\\" + DateTime.Now.Year + "\\" + DateTime.Now.Month + "\\" + DateTime.Now.Day + "\\" + fileName;
        }
    }
}
