/*
 * Holds process-wide logging state and drives its lifecycle. GlobalInit, guarded by lockObj, runs
 * its setup only once. It loads configuration, hooks domain unload and process exit to GlobalStop,
 * creates the default, file and email TargetQueues, and starts their loops when the configuration
 * is asynchronous. EnqueueTarget routes each TargetAction to one of those queues by its target's
 * type. GlobalStop drains the queues and flushes target caches, logs Monitor totals, then drains
 * counters and message queues before unloading the configured pools.
 */
using System;
using VelveTia.Logging.Config;
using VelveTia.Logging.Target;
using System.Threading;

namespace VelveTia.Logging
{
    /// <summary>
    /// Logger执行的基本环境对象
    /// </summary>
    public class LoggerGlobal
    {
        #region 属性及字段
        
        /// <summary>
        /// 全局GUID编号
        /// </summary>
        internal static string GlobalGUID;
        /// <summary>
        /// 默认的具有该功能的对象目标队列
        /// </summary>
        internal static TargetQueue TargetQueue_Default;
        /// <summary>
        /// 文件的具有该功能的对象目标队列
        /// </summary>
        internal static TargetQueue TargetQueue_File;
        /// <summary>
        /// 邮件的具有该功能的对象目标队列
        /// </summary>
        internal static TargetQueue TargetQueue_EMail;
        /// <summary>
        /// 全局初始化的时间
        /// </summary>
        internal static DateTime StartTime;

        internal readonly static object lockObj = new object();
        /// <summary>
        /// Set only at the end of GlobalInit; LoggerFactory checks it before handing out loggers.
        /// </summary>
        internal static bool IsGlobalInit = false;

        #endregion

        #region 方法

        /// <summary>
        /// 执行全局的初始化工作
        /// </summary>
        public static void GlobalInit()
        {
            lock (lockObj)
            {
                if (!IsGlobalInit)
                {
                    // A fresh GUID is taken at the one successful initialisation.
                    GlobalGUID = Guid.NewGuid().ToString();
                    StartTime = DateTime.Now;

                    // Configuration must be loaded first, because StartTargetQueues reads
                    // CurrentConfig.GlobalConfig.IsAsyn.
                    ConfigManager.InitCurrentLogConfig();
                    AppDomain.CurrentDomain.DomainUnload += GlobalStopEvent;
                    //默认应用程序域不会触发DomainUnload，进程退出时回收
                    AppDomain.CurrentDomain.ProcessExit += GlobalStopEvent;

                    // The queues are created even in synchronous mode; they are only left without
                    // processing loops.
                    TargetQueue_Default = new TargetQueue("default");
                    TargetQueue_File = new TargetQueue("file");
                    TargetQueue_EMail = new TargetQueue("email");

                    StartTargetQueues();

                    // Set only after every step has succeeded; if an earlier call throws, the flag
                    // stays false and GlobalInit can run again.
                    IsGlobalInit = true;
                    InnerLogger.Info("AppDomain Start: CurrentDomain:" + AppDomain.CurrentDomain.Id);
                }
                else
                {
                    // A repeated call changes nothing and only logs a warning.
                    InnerLogger.Warn("VelveTia.Logging已执行GlobalInit，不允许重复初始化");
                }
            }
        }

        /// <summary>
        /// 异步配置时启动各目标队列的处理线程（初始化时，及配置重新加载后）
        /// </summary>
        internal static void StartTargetQueues()
        {
            if (ConfigManager.CurrentConfig.GlobalConfig.IsAsyn)
            {
                TargetQueue_Default.LoopDealTargetQueue();
                TargetQueue_File.LoopDealTargetQueue();
                TargetQueue_EMail.LoopDealTargetQueue();
            }
        }

        /// <summary>
        /// 添加对象到相应的队列中
        /// </summary>
        /// <param name="action"></param>
        internal static void EnqueueTarget(TargetAction action)
        {
            // A null action is ignored.
            if (action == null) 
            {
                return;
            }

            // File actions go to the file queue and EMail actions to the email queue; every other
            // target type shares the default queue.
            if (action.Target.TargetType == TargetConst.File)
            {
                TargetQueue_File.Enqueue(action);
            }
            else if (action.Target.TargetType == TargetConst.EMail)
            {
                TargetQueue_EMail.Enqueue(action);
            }
            else
            {
                TargetQueue_Default.Enqueue(action);
            }
        }

        /// <summary>
        /// 监视进程是否退出，处理资源回收工作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void GlobalStopEvent(object sender, EventArgs e)
        {
            // Adapts the event signature of DomainUnload and ProcessExit to GlobalStop.
            GlobalStop();
        }

        /// <summary>
        /// 发生资源回收时，强制实施回收动作
        /// </summary>
        internal static void GlobalStop()
        {
            InnerLogger.Info("VelveTia.Logging被系统停止，启动资源回收");
            // Queues are drained only in asynchronous mode, and the count of processed items from
            // all three is summed for the log line.
            if (ConfigManager.CurrentConfig.GlobalConfig.IsAsyn)
            {
                //强制处理队列中剩余的动作
                int count = TargetQueue_Default.StrongHandDealTargetQueue();

                count += TargetQueue_File.StrongHandDealTargetQueue();
                count += TargetQueue_EMail.StrongHandDealTargetQueue();

                InnerLogger.Info("[Global::StrongHandWriteLog] [执行强制处理异步事项完成，共处理了" + count.ToString() + "项]");
            }
            else
            {
                InnerLogger.Info("[Global::StrongHandWriteLog] [未开启异步配置，无需执行强制处理异步事项]");
            }

            //强制回收未写目标的缓存
            foreach (ITarget target in ConfigManager.CurrentConfig.AllTargetList)
            {
                // Each target is flushed in its own try, so one failing target does not stop the
                // rest.
                try
                {
                    target.StrongWriteCache();
                }
                catch (Exception ex)
                {
                    InnerLogger.Warn("Global::StrongHandWriteLog [Target=" + target.Name + "] [EX=" + ex.ToString() + "]");
                }
            }

            // 统计相关数据
            InnerLogger.Info("[Global::StrongHandWriteLog] [执行强制回收处理完成]");
            // The total also includes HttpLogCount, which has no separate line below.
            InnerLogger.Info("[MonitorData] [TotalLogCount=" + Monitor.GetTotalLogCount().ToString() + "]");
            InnerLogger.Info("[MonitorData] [FileLogCount=" + Monitor.FileLogCount.ToString() + "]");
            InnerLogger.Info("[MonitorData] [EMailLogCount=" + Monitor.EMailLogCount.ToString() + "]");
            InnerLogger.Info("[MonitorData] [UdpLogCount=" + Monitor.UdpLogCount.ToString() + "]");
            InnerLogger.Info("[MonitorData] [MSMQLogCount=" + Monitor.MSMQLogCount.ToString() + "]");
            InnerLogger.Info("[MonitorData] [EventLogCount=" + Monitor.EventLogCount.ToString() + "]");
            InnerLogger.Info("[MonitorData] [TraceLogCount=" + Monitor.TraceLogCount.ToString() + "]");

            //计数器和队列在清空前交出剩余的数据
            foreach (Counter.Counter counter in ConfigManager.CurrentConfig.CounterPool.Values)
            {
                // Counters and queues hand over remaining data before UnLoadLogPoolConfig, since
                // these loops read collections held by CurrentConfig.
                counter.StrongHandDealCountInfo();
            }
            // Called directly, with a null sender and empty arguments, through its event-handler
            // signature.
            Queue.QueueFactory.StrongHandDealQueueInfo(null, EventArgs.Empty);

            // Unloading comes last, after every step that still reads the current configuration.
            ConfigManager.CurrentConfig.UnLoadLogPoolConfig();
            

            InnerLogger.Info("VelveTia.Logging资源回收结束");
            InnerLogger.Info("VelveTia.Logging停止!");
        }

        #endregion
    }
}
