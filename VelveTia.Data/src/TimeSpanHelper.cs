/*
 * Measures elapsed time in two independent ways: DateTime values read from the local clock, and
 * raw Stopwatch ticks taken from NowTimestamp. Each one-argument overload reads the current moment
 * and forwards to its two-argument form. Tick-based milliseconds are derived from tick-based
 * seconds. A begin value must come from the same family as the overload called, since a tick count
 * is not a DateTime.
 */
using System;
using System.Diagnostics;

namespace VelveTia.Data
{
    internal class TimeSpanHelper
    {
        /// <summary>
        /// 获取当前时戳
        /// </summary>
        /// <returns></returns>
        public static long NowTimestamp()
        {
            return Stopwatch.GetTimestamp();
        }
        /// <summary>
        /// 获取运行时合计毫秒
        /// </summary>
        /// <param name="begin">开始时间</param>
        /// <returns>合计毫秒</returns>
        public static double GetTotalMilliseconds(DateTime begin)
        {
            // DateTime.Now is local time, so a clock change between begin and end shifts the
            // result; if end falls before begin, the result is negative.
            var end = DateTime.Now;
            return GetTotalMilliseconds(begin, end);
        }
        /// <summary>
        /// 获取运行时合计毫秒
        /// </summary>
        /// <param name="begin">开始时间</param>
        /// <param name="end">结束时间</param>
        /// <returns>合计毫秒</returns>
        public static double GetTotalMilliseconds(DateTime begin, DateTime end)
        {
            var span = (end - begin);
            var totalMilliseconds = span.TotalMilliseconds;
            return totalMilliseconds;
        }
        /// <summary>
        /// 获取运行时合计毫秒
        /// </summary>
        /// <param name="begin">开始时间</param>
        /// <returns>合计毫秒</returns>
        public static double GetTotalMilliseconds(long begin)
        {
            // Pairs with a value from NowTimestamp, because both reads come from the same
            // Stopwatch counter.
            long end = Stopwatch.GetTimestamp();
            return GetTotalMilliseconds(begin, end);
        }
        /// <summary>
        /// 获取运行时合计毫秒
        /// </summary>
        /// <param name="begin">开始时间</param>
        /// <param name="end">结束时间</param>
        /// <returns>合计毫秒</returns>
        public static double GetTotalMilliseconds(long begin, long end)
        {
            // Scales the seconds result; for example, 2.5 seconds becomes 2500 milliseconds.
            var totalMilliseconds = GetTotalSeconds(begin, end) * 1000;
            return totalMilliseconds;
        }
        /// <summary>
        /// 获取运行时合计秒数
        /// </summary>
        /// <param name="begin">开始时间</param>
        /// <returns>合计秒数</returns>
        public static double GetTotalSeconds(DateTime begin)
        {
            var end = DateTime.Now;
            return GetTotalSeconds(begin, end);
        }
        /// <summary>
        /// 获取运行时合计秒数
        /// </summary>
        /// <param name="begin">开始时间</param>
        /// <param name="end">结束时间</param>
        /// <returns>合计秒数</returns>
        public static double GetTotalSeconds(DateTime begin, DateTime end)
        {
            var span = (end - begin);
            var totalSeconds = span.TotalSeconds;
            return totalSeconds;
        }
        /// <summary>
        /// 获取运行时合计秒数
        /// </summary>
        /// <param name="begin">开始时间</param>
        /// <returns>合计秒数</returns>
        public static double GetTotalSeconds(long begin)
        {
            long end = Stopwatch.GetTimestamp();
            return GetTotalSeconds(begin, end);
        }
        /// <summary>
        /// 获取运行时合计秒数
        /// </summary>
        /// <param name="begin">开始时间</param>
        /// <param name="end">结束时间</param>
        /// <returns>合计秒数</returns>
        public static double GetTotalSeconds(long begin, long end)
        {
            // The tick difference is divided by ticks per second. With a Frequency of 10,000,000
            // and a difference of 25,000,000, the result is 2.5. The cast to double keeps integer
            // division from dropping the fraction.
            var totalSeconds = ((double)(end - begin)) / Stopwatch.Frequency;
            return totalSeconds;
        }
    }
}
