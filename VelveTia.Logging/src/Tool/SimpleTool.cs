/*
 * Measures how long a delegate takes to run.
 */
using System;
using System.Web;
using System.Diagnostics;

namespace VelveTia.Logging.Tool
{
    public static class SimpleTool
    {
        /// <summary>
        /// 获取一段方法执行的时间间隔，以毫秒为单位
        /// </summary>
        /// <param name="doHandle">要执行的方法</param>
        /// <returns>执行时间</returns>
        public static long GetExcuteTime(Action doHandle)
        {
            long milliseconds = 0;
            // The Stopwatch brackets only the delegate call, and the method returns whole elapsed
            // milliseconds. An exception from doHandle propagates, and no time is returned.
            Stopwatch watch = new Stopwatch();
            watch.Start();
            doHandle();
            watch.Stop();
            milliseconds = watch.ElapsedMilliseconds;
            return milliseconds;
        }
    }

}
