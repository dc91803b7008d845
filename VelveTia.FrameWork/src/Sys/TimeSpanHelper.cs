/*
 * Measures elapsed time either from DateTime values or from Stopwatch timestamps. Take a start
 * value from NowTimestamp or DateTime.Now, then pass it to a GetTotalMilliseconds or
 * GetTotalSeconds overload. The one-argument forms read the current time themselves, and the
 * millisecond form on timestamps is derived from the seconds form.
 */
using System;
using System.Diagnostics;

namespace VelveTia.FrameWork.Sys
{
    /// <summary>
    /// 精确计时操作的帮助类
    /// </summary>
    public class TimeSpanHelper
    {
        /// <summary>
        /// 获取当前时间对应的指针时间
        /// </summary>
        /// <returns></returns>
        public static long NowTimestamp()
        {
            return Stopwatch.GetTimestamp();
        }

        #region 精确到毫秒计时支持

        /// <summary>
        /// 计算当前时间和开始时间之间的TotalMilliseconds
        /// </summary>
        /// <param name="begin"></param>
        /// <returns></returns>
        public static double GetTotalMilliseconds(DateTime begin)
        {
            // Uses local DateTime.Now, so begin should also be local time; a UTC begin would be
            // off by the zone offset.
            DateTime end = DateTime.Now;
            return GetTotalMilliseconds(begin, end);
        }

        /// <summary>
        /// 计算时间之间的TotalMilliseconds
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public static double GetTotalMilliseconds(DateTime begin, DateTime end)
        {
            return (end - begin).TotalMilliseconds;
        }

        /// <summary>
        /// 计算当前时间和开始时间之间的TotalMilliseconds
        /// </summary>
        /// <param name="begin"></param>
        /// <returns></returns>
        public static double GetTotalMilliseconds(long begin)
        {
            //获取当前时间
            long end = Stopwatch.GetTimestamp();
            // begin must be a Stopwatch timestamp from NowTimestamp, not DateTime ticks, because
            // the two count in different units.
            return GetTotalMilliseconds(begin, end);
        }

        /// <summary>
        /// 计算时间之间的TotalMilliseconds
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public static double GetTotalMilliseconds(long begin, long end)
        {
            // Multiplying seconds by 1000 keeps sub-millisecond precision in the fraction.
            return GetTotalSeconds(begin, end) * 1000;
        }

        #endregion


        #region 精确到秒计时支持

        /// <summary>
        /// 计算当前时间和开始时间之间的TotalSeconds
        /// </summary>
        /// <param name="begin"></param>
        /// <returns></returns>
        public static double GetTotalSeconds(DateTime begin)
        {
            DateTime end = DateTime.Now;
            return GetTotalSeconds(begin, end);
        }

        /// <summary>
        /// 计算时间之间的TotalSeconds
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public static double GetTotalSeconds(DateTime begin, DateTime end)
        {
            // A begin later than end yields a negative value.
            return (end - begin).TotalSeconds;
        }

        /// <summary>
        /// 计算当前时间和开始时间之间的TotalSeconds
        /// </summary>
        /// <param name="begin"></param>
        /// <returns></returns>
        public static double GetTotalSeconds(long begin)
        {
            //获取当前时间
            long end = Stopwatch.GetTimestamp();
            return GetTotalSeconds(begin, end);
        }

        /// <summary>
        /// 计算两个时间之间的TotalSeconds
        /// </summary>
        /// <param name="begin">起始</param>
        /// <param name="end">结束</param>
        /// <returns></returns>
        public static double GetTotalSeconds(long begin, long end)
        {
            long timestampDiff = end - begin;
            //获取Stopwatch通道的频率
            long frequency = Stopwatch.Frequency;

            // Timestamp ticks divided by Stopwatch.Frequency give seconds. With a frequency of
            // 10,000,000, a difference of 25,000,000 ticks is 2.5 seconds, which
            // GetTotalMilliseconds reports as 2500. The cast to double keeps the fraction that
            // integer division would drop.
            return timestampDiff / (double)frequency;
        }       
        #endregion

    }
}
