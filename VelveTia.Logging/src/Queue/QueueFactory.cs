/*
 * Hands out named Queue instances from the shared pool in ConfigManager.CurrentConfig.QueuePool,
 * creating and registering one on first request. When the application domain unloads, it flushes
 * the counters of every pooled queue. GetQueue does its lookup and insertion under one lock, so
 * concurrent callers asking for a missing name get the same instance.
 */
namespace VelveTia.Logging.Queue
{
    using System;
    using VelveTia.Logging.Config;

    /// <summary>
    /// 队列工厂（保持对现有队列的创建、获取管理）
    /// </summary>
    public static class QueueFactory
    {
        private static object obj = new object();

        static QueueFactory()
        {
            // The static constructor runs before the first use of any member, so the unload
            // handler is attached exactly once, at that point.
            AppDomain.CurrentDomain.DomainUnload += StrongHandDealQueueInfo;
        }

        /// <summary>
        /// 获取指定名称的队列信息
        /// </summary>
        /// <param name="queueName">队列名称</param>
        /// <returns>队列</returns>
        public static Queue GetQueue(string queueName)
        {
            lock (obj)
            {
                // Names are lowercased before lookup, so "Orders" and "ORDERS" map to the same
                // pooled queue.
                string key = queueName.ToLower();

                if (ConfigManager.CurrentConfig.QueuePool.ContainsKey(key))
                {
                    return ConfigManager.CurrentConfig.QueuePool[key];
                }

                InnerLogger.Warn("GetQueue '" + queueName + "', No have this Queue");

                Queue queue = new Queue(queueName);
                ConfigManager.CurrentConfig.QueuePool.Add(key, queue);

                return queue;
            }
        }

        /// <summary>
        /// 当Domain卸载时（Web.Stop\Windows.Stop）则强制处理队列计数
        /// </summary>
        internal static void StrongHandDealQueueInfo(object sender, EventArgs e)
        {
            foreach (var qu in ConfigManager.CurrentConfig.QueuePool.Values)
            {
                try
                {
                    qu.StrongHandDealCountInfo();
                }
                catch (Exception ex)
                {
                    InnerLogger.Warn("StrongHandDealQueueInfo [Queue=" + (qu == null ? "NULL" : qu.Name) + "] [EX=" + ex.ToString() + "]");
                }
            }

            InnerLogger.Info("VelveTia.Logging停止 [StrongHandDealQueueInfo] [执行强制回收计数器]!");
        }
    }
}
