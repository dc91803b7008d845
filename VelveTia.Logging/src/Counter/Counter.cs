/*
 * Sums counts per key on a background thread and passes each key's total to the OnSaveCountInfo
 * delegate once that key is due. AddCount only enqueues a CountInfo into the CountInfoQueue. The
 * thread started in the constructor runs DealQueue, which takes items off that queue and adds them
 * into the pool. Under LockDealWithQueue, the pool is shared by DealQueue, ThreadCollectCountInfo
 * and StrongHandDealCountInfo. ThreadCollectCountInfo hands due entries to the delegate and drops
 * those it reports as saved. StrongHandDealCountInfo drains the queue, reports every positive
 * total regardless of due time, and empties the pool.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace VelveTia.Logging.Counter
{
    /// <summary>
    /// 计数器对象，该类负责处理面向统计的动作，如访问量，某方法的调用量等。
    /// </summary>
    public class Counter
    {
        #region 字段

        /// <summary>
        /// 处理队列的线程对象
        /// </summary>
        private Thread thread_DealQueue;

        #endregion

        #region 属性

        /// <summary>
        /// 计数器的自定义名称
        /// </summary>
        public string Name
        {
            get
            {
                return m_Name;
            }
        }

        /// <summary>
        /// 计数器每个周期的间隔多长时间，以分钟为单位
        /// </summary>
        public int CollectPeriod
        {
            get
            {
                return m_CollectPeriod;
            }
            // A new period applies only to keys first seen afterwards; entries already in the pool
            // keep the due time computed when they were created.
            set
            {
                m_CollectPeriod = value;
            }
        }

        #endregion

        #region 构造函数

        /// <summary>
        /// 队列名为空
        /// </summary>
        public Counter()
            : this("", 3)
        {
        }

        #endregion

        #region 对外事件声明

        /// <summary>
        /// 保存统计数据时发生的事件对象
        /// </summary>
        public Delegate_SaveCountInfo OnSaveCountInfo;

        #endregion

        #region 私有字段定义

        /// <summary>
        /// One entry per key, holding the running total and the time after which
        /// ThreadCollectCountInfo may report it.
        /// </summary>
        private Dictionary<string, CollectCountInfo> m_CollectCountInfoPool = new Dictionary<string, CollectCountInfo>();
        /// <summary>
        /// Producers call AddCount from any thread; the single DealQueue thread of this instance is
        /// the consumer.
        /// </summary>
        private CountInfoQueue m_CountInfoQueue = new CountInfoQueue();
        /// <summary>
        /// Serialises pool access between the worker thread and the two save methods.
        /// </summary>
        private object LockDealWithQueue = new object();
        private string m_Name;
        private int m_CollectPeriod;

        #endregion

        #region 方法

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="name">计数器队列名称</param>
        public Counter(string name, int collectPeriod)
        {
            m_Name = name;
            m_CollectPeriod = collectPeriod;
            
            // Each Counter owns its own consumer thread, started as soon as the instance is built.
            thread_DealQueue = new Thread(DealQueue);
            // Background, so this endless loop does not keep the process alive at exit.
            thread_DealQueue.IsBackground = true;
            thread_DealQueue.Start();
        }

        /// <summary>
        /// 添加一个需要统计的数据key和数量count
        /// </summary>
        /// <param name="key">用于区分统计的关键字</param>
        /// <param name="count">统计的数量</param>
        public void AddCount(string key, int count)
        {
            m_CountInfoQueue.Enqueue(new CountInfo(key, count));
        }

        /// <summary>
        /// 处理当前队列中的统计数据，添加到时间统计对象中等待时间节点到达
        /// </summary>
        internal void DealQueue()
        {
            while (true)
            {
                // The item is taken before the lock is acquired, so the lock is held only while
                // the pool is updated.
                CountInfo countInfo = m_CountInfoQueue.Dequeue();
                //当前线程的唯一性
                lock (LockDealWithQueue)
                {
                    //处理统计数据为集
                    if (countInfo != null)
                    {
                        if (!m_CollectCountInfoPool.ContainsKey(countInfo.Key))
                        {
                            // The first count for a key creates a zero entry due CollectPeriod
                            // minutes later. CollectCountInfo truncates that time to the minute:
                            // at 10:02:40 with a period of 3, the entry is due at 10:05:00.
                            m_CollectCountInfoPool.Add(countInfo.Key, new CollectCountInfo(countInfo.Key, 0, DateTime.Now.AddMinutes(CollectPeriod)));
                        }

                        // Counts accumulate; adding 5 and then 7 for the same key leaves 12 until
                        // the entry is reported.
                        m_CollectCountInfoPool[countInfo.Key].Count = m_CollectCountInfoPool[countInfo.Key].Count + countInfo.Count;
                    }
                }
            }
        }

        /// <summary>
        /// 处理统计并发生保存动作
        /// </summary>
        internal void ThreadCollectCountInfo()
        {
            // With no handler, nothing is reported and pool entries are never removed here.
            if (OnSaveCountInfo == null) { return; }

            //当前线程的唯一性
            lock (LockDealWithQueue)
            {
                // Keys are collected and removed after the loop, because the dictionary cannot
                // change while its Values are being enumerated.
                List<string> removeKeyList = new List<string>();

                foreach (CollectCountInfo countInfo in m_CollectCountInfoPool.Values)
                {
                    //消除时间漂移，但满足时间约束的数据并发送保存事件，并从统计计算器中清除掉该数据
                    if (m_CollectCountInfoPool[countInfo.Key].MustUpdateTime <= DateTime.Now)
                    {
                        bool isSave;
                        try
                        {
                            // The handler's return value decides the entry's fate: true drops it,
                            // and false keeps it, with its total still growing, for the next call.
                            isSave = this.OnSaveCountInfo.Invoke(m_CollectCountInfoPool[countInfo.Key].Key, m_CollectCountInfoPool[countInfo.Key].Count);
                        }
                        catch (Exception ex)
                        {
                            //保存失败时保留数据，下次再保存
                            InnerLogger.Warn("Counter保存统计数据发生异常 [Counter=" + Name + "] [Key=" + countInfo.Key + "] [EX=" + ex.ToString() + "]");
                            // A throwing handler is treated like one that returned false, so the
                            // entry stays in the pool.
                            isSave = false;
                        }
                        if (isSave)
                        {
                            removeKeyList.Add(countInfo.Key);
                        }
                    }
                }

                foreach (string key in removeKeyList)
                {
                    m_CollectCountInfoPool.Remove(key);
                }
            }
        }

        /// <summary>
        /// 强制回收统计数据，及时实施保存操作
        /// </summary>
        internal void StrongHandDealCountInfo()
        {
            if (OnSaveCountInfo == null) { return; }

            //放入一个空对象，处理线程取走它时，此前入队的统计数据都已处理完（否则它手中的一项会在清空统计集后才加入）
            m_CountInfoQueue.Enqueue(null);
            // Polls every 10 ms until ClientCount is zero, that is, until the worker has taken the
            // null marker and everything enqueued before it.
            while (m_CountInfoQueue.ClientCount > 0)
            {
                Thread.Sleep(10);
            }

            //当前线程的唯一性
            lock (LockDealWithQueue)
            {
                //故意强制处理队列中的对象
                if (m_CountInfoQueue.ClientCount > 0)
                {
                    // The count is read once, so only items present at this point are folded into
                    // the pool.
                    for (int i = 0, count = m_CountInfoQueue.ClientCount; i < count; i++)
                    {
                        CountInfo countInfo = m_CountInfoQueue.Dequeue();
                        //处理统计数据为集
                        if (countInfo != null)
                        {
                            if (!m_CollectCountInfoPool.ContainsKey(countInfo.Key))
                            {
                                m_CollectCountInfoPool.Add(countInfo.Key, new CollectCountInfo(countInfo.Key, 0, DateTime.Now.AddMinutes(CollectPeriod)));
                            }

                            m_CollectCountInfoPool[countInfo.Key].Count = m_CollectCountInfoPool[countInfo.Key].Count + countInfo.Count;
                        }
                    }
                }

                //消除所有的统计数据
                foreach (CollectCountInfo collectCountInfo in m_CollectCountInfoPool.Values)
                {
                    // Zero or negative totals are dropped without calling the handler. Unlike
                    // ThreadCollectCountInfo, due time is ignored and the return value is not
                    // checked.
                    if (collectCountInfo.Count > 0)
                    {
                        //不关心异常部分，通知发生保存事件
                        OnSaveCountInfo.Invoke(collectCountInfo.Key, collectCountInfo.Count);
                    }
                }

                //清空统计集
                m_CollectCountInfoPool.Clear();
            }
        }

        #endregion
    }
}
