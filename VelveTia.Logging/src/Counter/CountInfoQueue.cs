/*
 * Buffers CountInfo items between producers and a consumer. A semaphore counts pending items so
 * that Dequeue blocks until something has been enqueued. Each Enqueue adds one item and one
 * semaphore count, and each Dequeue waits for one count and removes one item.
 */
namespace VelveTia.Logging.Counter
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// 计算信息队列（一个计算器指定的队列）
    /// </summary>
    internal class CountInfoQueue
    {
        /// <summary>
        /// 队列
        /// </summary>
        internal Queue<CountInfo> Queue = new Queue<CountInfo>();

        /// <summary>
        /// 控制线程数量的信号量
        /// </summary>
        private Semaphore phore;

        /// <summary>
        /// 锁对象
        /// </summary>
        private object _LockObj = new object();

        /// <summary>
        /// 计算信息队列
        /// </summary>
        internal CountInfoQueue()
        {
            // Starting at 0 means Dequeue blocks on an empty queue; a Release past 100000 pending
            // counts throws SemaphoreFullException, which Enqueue catches after the item is
            // already queued.
            phore = new Semaphore(0, 100000);
        }

        /// <summary>
        /// 计算信息队列
        /// </summary>
        /// <param name="minPhore"></param>
        /// <param name="maxPhore"></param>
        internal CountInfoQueue(int minPhore, int maxPhore)
        {
            // An initial count above zero lets Dequeue pass WaitOne with no item waiting;
            // Queue.Dequeue then throws on the empty queue and null is returned.
            phore = new Semaphore(minPhore, maxPhore);
        }

        /// <summary>
        /// 入队
        /// </summary>
        /// <param name="item"></param>
        internal void Enqueue(CountInfo item)
        {
            try
            {
                lock (_LockObj) { Queue.Enqueue(item); }
                phore.Release();
            }
            catch (Exception ex)
            {
                string msg = "CountInfoQueue队列Enqueue发生异常 [CountInfo::Key = {0}] [{1}]";
                msg = string.Format(msg, item == null ? "" : item.Key, ex.Message);

                InnerLogger.Error(msg);
            }
        }

        /// <summary>
        /// 出队
        /// </summary>
        /// <returns></returns>
        internal CountInfo Dequeue()
        {
            try
            {
                phore.WaitOne();
                lock (_LockObj) { return Queue.Dequeue(); }
            }
            catch (Exception ex)
            {
                InnerLogger.Error("CountInfoQueue队列Dequeue发生异常 [" + ex.Message + "]");
                // Null stands for any failure, so callers must handle it.
                return null;
            }
        }

        /// <summary>
        /// 队列任务数量
        /// </summary>
        internal int ClientCount
        {
            get { return Queue.Count; }
        }
    }
}
