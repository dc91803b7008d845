/*
 * Hands out named counters from the current configuration's counter pool and drives their periodic
 * collection. The static constructor starts a background thread that wakes once a second and calls
 * ThreadCollectCountInfo on every pooled counter. The same constructor hooks the AppDomain unload
 * event, so each counter can push out what it holds before the domain goes away. GetCounter
 * serialises lookups and lazy creation with a private lock.
 */
using System;
using System.Threading;
using VelveTia.Logging.Config;

namespace VelveTia.Logging.Counter
{
    /// <summary>
    /// CounterFactory
    /// </summary>
    public static class CounterFactory
    {
        private static object obj = new object();
        private static Thread thread_CollectCountInfo;

        /// <summary>
        /// 静态构造函数
        /// </summary>
        static CounterFactory()
        {
            //监听域的强行卸载事件
            AppDomain.CurrentDomain.DomainUnload += new EventHandler(CounterFactory.StrongHandDealCountInfo);
            // The thread is a background thread, so it does not keep the process alive. Its loop
            // never exits on its own.
            thread_CollectCountInfo = new Thread(new ThreadStart(CounterFactory.ThreadCollectCountInfo));
            thread_CollectCountInfo.IsBackground = true;
            thread_CollectCountInfo.Start();
        }
        /// <summary>
        /// 获取计数器 GetCounter
        /// </summary>
        public static Counter GetCounter(string counterName)
        {
            lock (obj)
            {
                // Lookups are case-insensitive, because the pool is keyed by the lowercased name,
                // just as in the configuration parser.
                string counterNameLower = counterName.ToLower();
                if (ConfigManager.CurrentConfig.CounterPool.ContainsKey(counterNameLower))
                {
                    return ConfigManager.CurrentConfig.CounterPool[counterNameLower];
                }
                else
                {
                    InnerLogger.Warn("GetCounter '" + counterName + "', No have this Counter");
                    // An unknown name is created on demand with the same 3-second collect period
                    // the configuration uses as its default. The key stays lowercased, while the
                    // Counter keeps the caller's original casing.
                    Counter counter = new Counter(counterName, 3);
                    ConfigManager.CurrentConfig.CounterPool.Add(counterNameLower, counter);
                    return counter;
                }
            }
        }
        /// <summary>
        /// 采集每秒记录数
        /// </summary>
        internal static void ThreadCollectCountInfo()
        {
            while (true)
            {
                // Each pass first sleeps 1000 ms, then asks every counter present in the pool at
                // that moment to collect.
                System.Threading.Thread.Sleep(1000);//1s
                foreach (Counter item in VelveTia.Logging.Config.ConfigManager.CurrentConfig.CounterPool.Values)
                {
                    item.ThreadCollectCountInfo();
                }
            }
        }
        /// <summary>
        /// 强制回收每秒记录数
        /// </summary>
        internal static void StrongHandDealCountInfo(object sender, System.EventArgs e)
        {
            foreach (Counter item in VelveTia.Logging.Config.ConfigManager.CurrentConfig.CounterPool.Values)
            {
                // Each counter is flushed inside its own try block, so one failing counter is
                // logged and the loop moves on to the remaining counters.
                try
                {
                    item.StrongHandDealCountInfo();
                }
                catch (System.Exception ex)
                {
                    InnerLogger.Warn("StrongHandDealCountInfo [Counter=" + item.Name + "] [EX=" + ex.ToString() + "]");
                }
            }
            InnerLogger.Info("VelveTia.Logging停止 [StrongHandDealCountInfo] [执行强制回收计数器]!");
        }
    }
}
