/*
 * Keeps static counts of log writes per target type. SetCount adds one to the counter matching the
 * exact runtime type of the target it receives, and GetTotalLogCount sums all seven counters.
 */
using VelveTia.Logging.Target;

namespace VelveTia.Logging
{
    public class Monitor
    {
        /**
         * 1、记录Log的总条数
         * 2、记录各个Target的记录条数
         * */

        public static long FileLogCount { get; private set; }
        public static long EMailLogCount { get; private set; }
        public static long MSMQLogCount { get; private set; }
        public static long EventLogCount { get; private set; }
        public static long UdpLogCount { get; private set; }
        public static long TraceLogCount { get; private set; }
        public static long HttpLogCount { get; private set; }

        public static long GetTotalLogCount()
        {
            // FileTarget calls SetCount on every enabled WriteTo, even when the text only goes
            // into the cache, so these counts are writes requested rather than lines flushed.
            return FileLogCount + EMailLogCount + MSMQLogCount + EventLogCount + UdpLogCount + TraceLogCount + HttpLogCount;
        }

        /// <summary>
        /// Synchronized on a static method locks on the type, so concurrent increments from
        /// different targets do not lose updates.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public static void SetCount(object target)
        {
            if (target == null)
            {
                return;
            }

            var type = target.GetType();
            // The type is compared exactly, so a subclass of a listed target matches no branch and
            // nothing is counted.
            if (type == typeof(FileTarget))
            {
                FileLogCount++;
            }
            if (type == typeof(EMailTarget))
            {
                EMailLogCount++;
            }
            if (type == typeof(MSMQTarget))
            {
                MSMQLogCount++;
            }
            if (type == typeof(EventTarget))
            {
                EventLogCount++;
            }
            if (type == typeof(UdpTarget))
            {
                UdpLogCount++;
            }
            if (type == typeof(TraceTarget))
            {
                TraceLogCount++;
            }
            if (type == typeof(HttpTarget))
            {
                HttpLogCount++;
            }
        }
    }
}
