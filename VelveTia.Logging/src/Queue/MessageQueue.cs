/*
 * Holds MessageInfo items for a consumer, pairing the queue with a semaphore so that Dequeue
 * blocks until an item has been enqueued. Enqueue adds one item and releases one count; Dequeue
 * waits for one count and removes one item, returning null on any failure.
 */
namespace VelveTia.Logging.Queue
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using VelveTia.Logging.Config;
    using VelveTia.Logging.Counter;

    /// <summary>
    /// 消息队列
    /// </summary>
    internal class MessageQueue
    {
        /// <summary>
        /// 队列
        /// </summary>
        internal Queue<MessageInfo> Queue = new Queue<MessageInfo>();

        /// <summary>
        /// 控制队列（线程）数量的信号量
        /// </summary>
        private Semaphore phore;

        /// <summary>
        /// 锁对象
        /// </summary>
        private object _LockObj = new object();

        /// <summary>
        /// 消息队列
        /// </summary>
        internal MessageQueue()
        {
            // With an initial count of 0, Dequeue blocks on an empty queue; the 100000 cap bounds
            // pending counts, and beyond it Release throws and the catch logs the failure.
            phore = new Semaphore(0, 100000);
        }

        /// <summary>
        /// 消息队列
        /// </summary>
        /// <param name="minPhore"></param>
        /// <param name="maxPhore"></param>
        internal MessageQueue(int minPhore, int maxPhore)
        {
            // A non-zero minPhore lets Dequeue pass WaitOne before any Enqueue; Dequeue on the
            // empty queue then throws and null is returned.
            phore = new Semaphore(minPhore, maxPhore);
        }

        /// <summary>
        /// 入队
        /// </summary>
        /// <param name="item"></param>
        internal void Enqueue(MessageInfo item)
        {
            // Null items are dropped before the semaphore is touched, so counts and items stay
            // matched.
            if (item == null)
            {
                return;
            }

            try
            {
                lock (_LockObj) { Queue.Enqueue(item); }
                phore.Release();
            }
            catch (Exception ex)
            {
                string msg = "MessageQueue队列Enqueue发生异常 [MessageInfo = {0}] [{1}]";
                msg = string.Format(msg, item == null ? "" : item.ToString(), ex.Message);

                InnerLogger.Error(msg);
            }
        }

        /// <summary>
        /// 出队
        /// </summary>
        /// <returns></returns>
        internal MessageInfo Dequeue()
        {
            try
            {
                phore.WaitOne();
                lock (_LockObj) { return Queue.Dequeue(); }
            }
            catch (Exception ex)
            {
                InnerLogger.Error("MessageQueue队列Dequeue发生异常 [" + ex.Message + "]");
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
