/*
 * Runs the callbacks of queued messages on one background thread for each Queue instance. Enqueue
 * hands items to the MessageQueue this instance owns. DealQueue, started by the constructor, loops
 * forever, taking items and invoking each non-null Callback under LockDealWithQueue.
 * StrongHandDealCountInfo waits for the worker to take what was queued, then runs any leftovers on
 * the calling thread under the same lock, so callbacks never run at the same time.
 */
using System.Collections.Generic;
using System.Threading;

namespace VelveTia.Logging.Queue
{
    /// <summary>
    /// 队列对象，该类负责处理面向队列的动作，如消息队列的发送操作
    /// </summary>
    public class Queue
    {
        /// <summary>
        /// 处理队列的线程对象
        /// </summary>
        private Thread thread_DealQueue;

        #region 属性

        /// <summary>
        /// 队列的自定义名称
        /// </summary>
        public string Name
        {
            get
            {
                return m_Name;
            }
        }

        #endregion

        #region 队列执行方法构造函数

        /// <summary>
        /// 队列名为空
        /// </summary>
        public Queue()
            : this("")
        {
        }

        #endregion

        #region 私有字段定义

        private MessageQueue m_MessageQueue = new MessageQueue();
        private object LockDealWithQueue = new object();
        private string m_Name;
        private int m_CollectPeriod;

        #endregion

        #region 方法

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="name">队列名称</param>
        public Queue(string name)
        {
            m_Name = name;
            thread_DealQueue = new Thread(DealQueue);
            // A background thread does not keep the process alive, so messages still queued at
            // exit may never run.
            thread_DealQueue.IsBackground = true;
            thread_DealQueue.Start();
        }

        /// <summary>
        /// 添加消息对象到消息队列中
        /// </summary>
        /// <param name="item"></param>
        public void Enqueue(MessageInfo item)
        {
            m_MessageQueue.Enqueue(item);
        }

        /// <summary>
        /// 处理当前队列中的消息对象，执行其回调方法
        /// </summary>
        internal void DealQueue()
        {
            while (true)
            {
                // Dequeue blocks until an item arrives and returns null on failure, which the
                // check below skips.
                MessageInfo message = m_MessageQueue.Dequeue();
                //当前线程的唯一性
                lock (LockDealWithQueue)
                {
                    //执行消息的回调
                    if (message != null && message.Callback != null)
                    {
                        message.Callback.Invoke(message);
                    }
                }
            }
        }

        /// <summary>
        /// 强制处理队列中剩余的消息对象
        /// </summary>
        internal void StrongHandDealCountInfo()
        {
            //放入一个空消息，处理线程取走它时，此前入队的消息都已执行完回调
            m_MessageQueue.Enqueue(new MessageInfo(null, null, null, null));
            // The placeholder has no callback, so once the count reaches zero every message queued
            // before it has been taken by the worker. The loop checks again every 10 ms.
            while (m_MessageQueue.ClientCount > 0)
            {
                Thread.Sleep(10);
            }

            //当前线程的唯一性
            lock (LockDealWithQueue)
            {
                //故意强制处理队列中的对象
                if (m_MessageQueue.ClientCount > 0)
                {
                    // The count is fixed on entry to the loop, so messages that arrive while it
                    // runs are left for the worker.
                    for (int i = 0, count = m_MessageQueue.ClientCount; i < count; i++)
                    {
                        MessageInfo message = m_MessageQueue.Dequeue();
                        //执行消息的回调
                        if (message != null && message.Callback != null)
                        {
                            message.Callback.Invoke(message);
                        }
                    }
                }
            }
        }

        #endregion
    }
}
