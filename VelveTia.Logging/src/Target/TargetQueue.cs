/*
 * Decouples log writes from callers for one target. Enqueue stores a TargetAction and releases one
 * semaphore count, and a dedicated thread started by LoopDealTargetQueue loops forever, waiting
 * on the semaphore, then taking each action and passing it to its target's WriteTo. On domain unload,
 * StrongHandDealTargetQueue aborts that thread and writes whatever is still queued on the calling
 * thread. All writes, from the loop or the drain, run under the static LockDealWithQueue, so only
 * one write at a time happens across every TargetQueue in the process.
 */
namespace VelveTia.Logging.Target
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using VelveTia.Logging.Counter;

    /// <summary>
    /// 目标计算信息队列
    /// </summary>
    internal class TargetQueue
    {
        /// <summary>
        /// 队列
        /// </summary>
        internal Queue<TargetAction> Queue = new Queue<TargetAction>();

        /// <summary>
        /// 控制队列（线程）数量的信号量
        /// </summary>
        private Semaphore phore;

        /// <summary>
        /// 基于目标的队列处理线程
        /// </summary>
        private Thread thread_DealQueue;

        /// <summary>
        /// 目标名称
        /// </summary>
        private string Name;

        /// <summary>
        /// 锁对象
        /// </summary>
        private object _LockObj = new object();

        /// <summary>
        /// 计算信息队列
        /// </summary>
        /// <param name="name">Target名称</param>
        internal TargetQueue(string name)
        {
            Name = name;
            // An initial count of 0 makes the worker block until the first Enqueue; past 100000
            // pending counts, Release throws SemaphoreFullException, which Enqueue logs while the
            // item stays in Queue.
            phore = new Semaphore(0, 100000);
        }

        /// <summary>
        /// 计算信息队列
        /// </summary>
        /// <param name="name">Target名称</param>
        /// <param name="minPhore"></param>
        /// <param name="maxPhore"></param>
        internal TargetQueue(string name, int minPhore, int maxPhore)
        {
            Name = name;
            phore = new Semaphore(minPhore, maxPhore);
        }

        /// <summary>
        /// 入队
        /// </summary>
        /// <param name="item"></param>
        internal void Enqueue(TargetAction item)
        {
            try
            {
                lock (_LockObj) { Queue.Enqueue(item); }
                phore.Release();
            }
            catch (Exception ex)
            {
                string msg = "TargetQueue队列Enqueue发生异常 [Target::Name = {0}] [{1}] [{2}]";
                msg = string.Format(msg,
                    item == null ? "TargetAction=NULL" :
                    item.Target == null ? "TargetAction.Target=NULL" : item.Target.Name, item.LogContent, ex.Message);

                InnerLogger.Error(msg);
            }
        }

        /// <summary>
        /// 出队
        /// </summary>
        /// <returns></returns>
        internal TargetAction Dequeue()
        {
            // The caller has passed the semaphore; an empty queue, or any failure, gives null.
            try
            {
                lock (_LockObj) { return Queue.Count > 0 ? Queue.Dequeue() : null; }
            }
            catch (Exception ex)
            {
                InnerLogger.Error("TargetQueue队列Dequeue发生异常 [" + ex.Message + "]");
            }
            return null;
        }

        /// <summary>
        /// 队列任务数量
        /// </summary>
        internal int ClientCount
        {
            get { return Queue.Count; }
        }

        /// <summary>
        /// 启动队列处理线程
        /// </summary>
        internal void LoopDealTargetQueue()
        {
            // Calling this more than once starts another worker on the same queue and replaces the
            // stored thread reference.
            thread_DealQueue = new Thread(DealQueue);
            thread_DealQueue.IsBackground = true;
            thread_DealQueue.Start();
            InnerLogger.Info("TargetQueue[" + Name + "] ThreadID:" + thread_DealQueue.ManagedThreadId + " Start!");
        }

        /// <summary>
        /// 基于目标的队列处理方法
        /// </summary>
        private void DealQueue()
        {
            while (true)
            {
                phore.WaitOne();
                // Each item is taken and written under the lock, so StrongHandDealTargetQueue waits
                // for a write in progress and then finds every item not yet written in the queue.
                lock (LockDealWithQueue)
                {
                    TargetAction ta = Dequeue();
                    if (ta != null)
                    {
                        ITarget target = ta.Target;
                        string logContent = ta.LogContent;
                        string layout = ta.Layout;

                        try
                        {
                            ta.Target.WriteTo(logContent, layout);
                        }
                        catch (Exception ex)
                        {
                            InnerLogger.Warn("日志目标记录日志发生异常[TargetQueue-" + Name + "] [Target=" + target.Name + "] [LogContent=" + logContent +
                                "] [EX=" + ex.ToString() + "] [ThreadID:" + Thread.CurrentThread.ManagedThreadId + "," + thread_DealQueue.ManagedThreadId + "]");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 当Domain卸载时（Web.Stop\Windows.Stop，（AppDomain.CurrentDomain.DomainUnload）时则强制处理队列计数，立即执行此方法进行队列处理
        /// </summary>
        internal int StrongHandDealTargetQueue()
        {
            int queueCount = 0;

            lock (LockDealWithQueue)
            {
                try
                {
                    // Aborted under the lock, the worker holds no item; if it was never started,
                    // thread_DealQueue is null and the resulting NullReferenceException is swallowed.
                    thread_DealQueue.Abort();
                }
                catch
                { }

                // The count is taken once. With 3 items queued, exactly 3 are dequeued and
                // written; items added afterwards stay queued.
                queueCount = ClientCount;
                if (ClientCount > 0)
                {
                    for (int i = 0; i < queueCount; i++)
                    {
                        TargetAction ta = Dequeue();

                        if (ta != null)
                        {
                            ITarget target = ta.Target;

                            string logContent = ta.LogContent;
                            string layout = ta.Layout;

                            try
                            {
                                ta.Target.WriteTo(logContent, layout);
                            }
                            catch (Exception ex)
                            {
                                InnerLogger.Warn("日志目标记录日志发生异常[TargetQueue] [GlobalGUID=" + LoggerGlobal.GlobalGUID + "] [Target=" + target.Name + "] [LogContent=" + logContent +
                                    "] [EX=" + ex.ToString() + "]");
                            }
                        }
                    }
                }
            }

            // Returns the number of items found at the start of the drain, not the number written
            // successfully.
            return queueCount;
        }

        /// <summary>
        /// 队列执行锁对象
        /// </summary>
        private static object LockDealWithQueue = new object();
    }

    /// <summary>
    /// Snapshot of one pending write: the target plus the content and layout later passed to its
    /// WriteTo.
    /// </summary>
    internal class TargetAction
    {
        public TargetAction(ITarget target, string logContent, string layout)
        {
            Target = target;
            LogContent = logContent;
            Layout = layout;
        }

        public ITarget Target { get; set; }
        public string LogContent { get; set; }
        public string Layout { get; set; }
    }
}
