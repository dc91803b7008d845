/*
 * Defines the configured loggers and their per-level settings. A Logger is built from one XML
 * node. It first collects the targets named on the node, then builds a LoggerLevel for each Level
 * child, adds the logger's own targets to each level and sets the matching enabled flag. Each
 * public level method checks its flag and then passes the message and optional object to WriteLog.
 * WriteLog applies the logger, level and global IsLog switches, picks a layout and writes to each
 * of the level's targets. Message-queue targets are written directly, and other targets are
 * written directly or queued for asynchronous writing when both the global and the target settings
 * allow it.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using VelveTia.Logging.Target;
using VelveTia.Logging.Config;
using VelveTia.Logging.Entity;

namespace VelveTia.Logging
{
    /// <summary>
    /// LoggerLevel
    /// </summary>
    public class LoggerLevel
    {
        private string _Level;
        private bool _IsLog;
        private string _Layout;
        private List<ITarget> _TargetList = new List<ITarget>();
        /// <summary>
        /// 构造
        /// </summary>
        public LoggerLevel(XmlNode levelNode, List<ITarget> allTargetList)
        {
            // IsLog is true unless the attribute equals "false" in any casing, so a missing
            // attribute enables the level. Layout is stored lowercased.
            this._Level = LogLevel.GetLevel(XmlHelper.GetNodeAttr(levelNode, "level"));
            this._IsLog = XmlHelper.GetNodeAttr(levelNode, "IsLog").ToLower() == "false" ? false : true;
            this._Layout = XmlHelper.GetNodeAttr(levelNode, "Layout").ToLower();
            //设置当前级别目标的可用与否
            foreach (ITarget target in allTargetList)
            {
                string targetName = target.Name.ToLower();
                // Wrapping both the list and the name in commas makes the match exact. With
                // targets="file,db", the list ",file,db," contains ",db," but not a partial name
                // such as ",d,". Spaces count, so "file, db" does not match "db".
                string targetsList = "," + XmlHelper.GetNodeAttr(levelNode, "targets").ToLower() + ",";
                if (!string.IsNullOrEmpty(targetName) && targetsList.Contains("," + targetName + ","))
                {
                    this.AddTarget(target);
                }
            }
        }

        /// <summary>
        /// 级别
        /// </summary>
        public string Level
        {
            get { return _Level; }
        }

        /// <summary>
        /// 日志是否可用
        /// </summary>
        public bool IsLog
        {
            get { return _IsLog; }
            set { _IsLog = value; }
        }

        /// <summary>
        /// 日志布局
        /// </summary>
        public string Layout
        {
            get
            {
                return _Layout;
            }

            set
            {
                _Layout = value;
            }
        }

        /// <summary>
        /// 此级别的目标列表
        /// </summary>
        public List<ITarget> TargetList
        {
            get { return _TargetList; }
        }

        /// <summary>
        /// 为Logger添加TgargetList
        /// </summary>
        public void AddTarget(ITarget target)
        {
            TargetHelper.AddTarget(this.TargetList, target);
        }
    }
    /// <summary>
    /// Logger
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// Set only while the constructor parses the XML, through SetLevelEnabled. They are read on
        /// every log call to skip work quickly.
        /// </summary>
        private volatile bool _IsTraceEnabled;
        private volatile bool _IsDebugEnabled;
        private volatile bool _IsInfoEnabled;
        private volatile bool _IsWarnEnabled;
        private volatile bool _IsErrorEnabled;
        private volatile bool _IsFatalEnabled;
        private string _LoggerName;
        private bool _IsLog;
        private string _Layout;
        private Dictionary<string, LoggerLevel> _LoggerLevelList = new Dictionary<string, LoggerLevel>();
        private List<ITarget> _TargetList = new List<ITarget>();

        /// <summary>
        /// IsTraceEnabled
        /// </summary>
        public bool IsTraceEnabled
        {
            get { return _IsTraceEnabled; }
        }

        /// <summary>
        /// IsDebugEnabled
        /// </summary>
        public bool IsDebugEnabled
        {
            get { return _IsDebugEnabled; }
        }

        /// <summary>
        /// IsInfoEnabled
        /// </summary>
        public bool IsInfoEnabled
        {
            get { return _IsInfoEnabled; }
        }

        /// <summary>
        /// IsWarnEnabled
        /// </summary>
        public bool IsWarnEnabled
        {
            get { return _IsWarnEnabled; }
        }

        /// <summary>
        /// IsErrorEnabled
        /// </summary>
        public bool IsErrorEnabled
        {
            get { return _IsErrorEnabled; }
        }

        /// <summary>
        /// IsFatalEnabled
        /// </summary>
        public bool IsFatalEnabled
        {
            get { return _IsFatalEnabled; }
        }

        /// <summary>
        /// LoggerLevelList
        /// </summary>
        public Dictionary<string, LoggerLevel> LoggerLevelList
        {
            get { return _LoggerLevelList; }
        }

        /// <summary>
        /// TargetList
        /// </summary>
        public List<ITarget> TargetList
        {
            get { return _TargetList; }
        }

        /// <summary>
        /// 此Logger对象名称
        /// </summary>
        public string LoggerName
        {
            get { return _LoggerName; }
        }

        /// <summary>
        /// 日志是否可用
        /// </summary>
        public bool IsLog
        {
            get { return _IsLog; }
            set { _IsLog = value; }
        }

        /// <summary>
        /// 日志布局
        /// </summary>
        public string Layout
        {
            get
            {
                return _Layout;
            }

            set
            {
                _Layout = value;
            }
        }

        /// <summary>
        /// 基于Logger配置文件构造；先是解析Xml
        /// </summary>
        internal Logger(XmlNode loggerNode, List<ITarget> allTargetList)
        {
            this._LoggerName = XmlHelper.GetNodeAttr(loggerNode, "name");
            this._IsLog = XmlHelper.GetNodeAttr(loggerNode, "IsLog").ToLower() == "false" ? false : true;
            this._Layout = XmlHelper.GetNodeAttr(loggerNode, "Layout").ToLower();
            //解析Targets
            this.ConfigureTargetListFromXmlNode(loggerNode, allTargetList);
            //解析Level
            this.ConfigureLoggerLevelFromXmlNode(loggerNode.SelectNodes("Level"), allTargetList);
        }

        /// <summary>
        /// 基于Logger名称构造
        /// </summary>
        internal Logger(string loggerName)
        {
            // A logger built from a name alone has IsLog false and no levels. Every level flag
            // stays false, so all of its log calls do nothing.
            this._LoggerName = loggerName;
            this._IsLog = false;
            this._Layout = string.Empty;
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        public void Trace(string customerInfo)
        {
            this.Trace(null, customerInfo);
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        public void TraceFormat(string logFormat, params string[] args)
        {
            // The format is applied before the enabled check in Trace, so the formatting cost, and
            // any FormatException from a bad format, happen even when Trace is off. The other
            // *Format overloads behave the same way.
            string dataString = string.Format(logFormat, args);
            this.Trace(null, dataString);
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        public void Trace(object obj, string customerInfo = "")
        {
            // The flag gates the dictionary lookup. It is set in the same parsing pass that adds
            // the level's LoggerLevel entry.
            if (this.IsTraceEnabled)
            {
                WriteLog(obj, customerInfo, this.LoggerLevelList[LogLevel.Trace]);
            }
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        public void Trace(object obj, string logFormat, params string[] args)
        {
            string dataString = string.Format(logFormat, args);
            this.Trace(obj, dataString);
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        public void Debug(string customerInfo)
        {
            this.Debug(null, customerInfo);
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        public void DebugFormat(string logFormat, params string[] args)
        {
            string dataString = string.Format(logFormat, args);
            this.Debug(null, dataString);
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        public void Debug(object obj, string customerInfo = "")
        {
            if (this.IsDebugEnabled)
            {
                WriteLog(obj, customerInfo, this.LoggerLevelList[LogLevel.Debug]);
            }
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        public void Debug(object obj, string logFormat, params string[] args)
        {
            string dataString = string.Format(logFormat, args);
            this.Debug(obj, dataString);
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        public void Info(string CustomerInfo)
        {
            this.Info(null, CustomerInfo);
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        public void InfoFormat(string logFormat, params string[] args)
        {
            string dataString = string.Format(logFormat, args);
            this.Info(null, dataString);
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        public void Info(object obj, string CustomerInfo = "")
        {
            if (this.IsInfoEnabled)
            {
                WriteLog(obj, CustomerInfo, this.LoggerLevelList[LogLevel.Info]);
            }
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        public void Info(object obj, string logFormat, params string[] args)
        {
            string dataString = string.Format(logFormat, args);
            this.Info(obj, dataString);
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        public void Warn(string customerInfo)
        {
            this.Warn(null, customerInfo);
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        public void WarnFormat(string logFormat, params string[] args)
        {
            string dataString = string.Format(logFormat, args);
            this.Warn(null, dataString);
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        public void Warn(object obj, string customerInfo = "")
        {
            if (this.IsWarnEnabled)
            {
                WriteLog(obj, customerInfo, this.LoggerLevelList[LogLevel.Warn]);
            }
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        public void Warn(object obj, string logFormat, params string[] args)
        {
            string dataString = string.Format(logFormat, args);
            this.Warn(obj, dataString);
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        public void Error(string customerInfo)
        {
            this.Error(null, customerInfo);
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        public void ErrorFormat(string logFormat, params string[] args)
        {
            string dataString = string.Format(logFormat, args);
            this.Error(null, dataString);
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        public void Error(object obj, string customerInfo = "")
        {
            if (this.IsErrorEnabled)
            {
                WriteLog(obj, customerInfo, this.LoggerLevelList[LogLevel.Error]);
            }
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        public void Error(object obj, string logFormat, params string[] args)
        {
            string dataString = string.Format(logFormat, args);
            this.Error(obj, dataString);
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        public void Fatal(string customerInfo)
        {
            this.Fatal(null, customerInfo);
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        public void FatalFormat(string logFormat, params string[] args)
        {
            string dataString = string.Format(logFormat, args);
            this.Fatal(null, dataString);
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        public void Fatal(object obj, string CustomerInfo = "")
        {
            if (this.IsFatalEnabled)
            {
                WriteLog(obj, CustomerInfo, this.LoggerLevelList[LogLevel.Fatal]);
            }
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        public void Fatal(object obj, string logFormat, params string[] args)
        {
            string dataString = string.Format(logFormat, args);
            this.Fatal(obj, dataString);
        }

        /// <summary>
        /// 写日志方法
        /// </summary>
        private void WriteLog(object obj, string CustomerInfo, LoggerLevel loggerLevel)
        {
            try
            {
                // All three switches must be on: this logger's IsLog, the level's IsLog and the
                // global IsLog. Turning off any one of them silences output.
                if (this.IsLog && loggerLevel.IsLog && ConfigManager.CurrentConfig.GlobalConfig.IsLog)
                {
                    // A non-empty layout on the level overrides the logger's layout. Otherwise the
                    // logger-wide layout is used.
                    string logLayout = string.IsNullOrEmpty(loggerLevel.Layout) ? this.Layout : loggerLevel.Layout;
                    string strObject = Unity.BuildObjectInfo(obj);
                    if (!string.IsNullOrEmpty(strObject))
                    {
                        // The object's description goes on its own line. For example, "saved" with
                        // object info "Id=5" becomes "saved" + NewLine + "Id=5".
                        strObject = Environment.NewLine + strObject;
                    }
                    string newValue = CustomerInfo + strObject;
                    foreach (ITarget target in loggerLevel.TargetList)
                    {
                        // The type check ignores case, and a target whose type is "msmq" is cast
                        // to MSMQTarget. Such targets are always written on the calling thread and
                        // never go through the async queue.
                        if (target.TargetType.ToLower() == "msmq")
                        {
                            try
                            {
                                MSMQTarget msmqTarget = (MSMQTarget)target;
                                // In string mode the queue gets the same text and layout as other
                                // targets. Otherwise it gets an MSMQProxEntity built from the raw
                                // object and CustomerInfo, without the rendered object text.
                                if (msmqTarget.IsSendString)//发字符串
                                {
                                    msmqTarget.WriteTo(newValue, logLayout);
                                }
                                else
                                {
                                    //发送对象
                                    MSMQProxEntity msmqProxEntity = new MSMQProxEntity();
                                    msmqProxEntity.SetMessage(obj, CustomerInfo);
                                    msmqTarget.WriteObjectTo(msmqProxEntity);
                                }
                            }
                            catch (Exception ex)
                            {
                                InnerLogger.Warn("日志目标记录日志发生异常 [Logger=" + this.LoggerName
                                    + "] [Level=" + loggerLevel.Level
                                    + "] [Target=" + target.Name
                                    + "] [EX=" + ex.ToString() + "]");
                            }
                        }
                        else
                        {
                            // Asynchronous writing needs both the global IsAsyn and the target's
                            // own IsAsyn. The write is then wrapped in a TargetAction and handed
                            // to LoggerGlobal's queue instead of running here.
                            if (ConfigManager.CurrentConfig.GlobalConfig.IsAsyn && target.IsAsyn)
                            {
                                //加入队列
                                TargetAction targetAction = new TargetAction(target, newValue, logLayout);
                                LoggerGlobal.EnqueueTarget(targetAction);
                            }
                            else
                            {
                                // Each synchronous target write is caught on its own, so a failing
                                // target is logged and the remaining targets still receive the
                                // message.
                                try
                                {
                                    target.WriteTo(newValue, logLayout);
                                }
                                catch (Exception ex)
                                {
                                    InnerLogger.Warn("日志目标记录日志发生异常 [Logger=" + this.LoggerName
                                        + "] [Level=" + loggerLevel.Level
                                        + "] [Target=" + target.Name
                                        + "] [EX=" + ex.ToString() + "]");
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached for failures outside the per-target catches, such as in BuildObjectInfo
                // or when enqueuing. The exception is logged with the logger and level, then
                // passed to Unity.CreateException.
                InnerLogger.Warn("日志目标记录日志发生异常 [Logger=" + this.LoggerName
                    + "] [Level=" + loggerLevel.Level
                    + "] [EX=" + ex.ToString() + "]");
                //实例化自定义异常
                Unity.CreateException(ex.Message, ex);
            }
        }

        /// <summary>
        /// 解析LoggerLevelList
        /// </summary>
        private void ConfigureLoggerLevelFromXmlNode(XmlNodeList levelList, List<ITarget> allTargetList)
        {
            if ((levelList != null) && (levelList.Count > 0))
            {
                string level;
                LoggerLevel sblevel;
                foreach (XmlNode levelNode in levelList)
                {
                    // Level nodes whose level attribute LogLevel.GetLevel turns into an empty
                    // string are skipped completely, with no flag and no entry.
                    level = LogLevel.GetLevel(XmlHelper.GetNodeAttr(levelNode, "level"));
                    if (!string.IsNullOrEmpty(level))
                    {
                        //1将此Level纳入已允许的等级列表中
                        this.SetLevelEnabled(level);
                        //2;添加此级别相关信息
                        sblevel = new LoggerLevel(levelNode, allTargetList);
                        // The logger-wide targets, collected earlier in the constructor, are added
                        // to each level's own targets. That is why ConfigureTargetListFromXmlNode
                        // must run first.
                        TargetHelper.AddTarget(sblevel.TargetList, this.TargetList);//Logger级别添加目标
                        //3;加入列表中；All级别服务于它开启的每个未单独配置的级别
                        if (level == LogLevel.All)
                        {
                            // An "all" node fills only the levels not yet present, and one
                            // LoggerLevel object is shared by all of them. So the order matters:
                            // an error Level placed before "all" keeps its own entry, and one
                            // placed after "all" replaces the shared entry through the indexer
                            // below.
                            foreach (string eachLevel in LogLevel.levels)
                            {
                                if (!this.LoggerLevelList.ContainsKey(eachLevel))
                                {
                                    this.LoggerLevelList.Add(eachLevel, sblevel);
                                }
                            }
                        }
                        else if (this.LoggerLevelList.ContainsKey(level))
                        {
                            this.LoggerLevelList[level] = sblevel;
                        }
                        else
                        {
                            this.LoggerLevelList.Add(level, sblevel);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 解析Target列表
        /// </summary>
        private void ConfigureTargetListFromXmlNode(XmlNode loggerNode, List<ITarget> allTargetList)
        {
            string targetName;
            string targetsList;
            foreach (ITarget target in allTargetList)
            {
                targetName = target.Name.ToLower();
                // Uses the same comma-wrapped exact-name match as LoggerLevel. Targets with an
                // empty name are never selected.
                targetsList = "," + XmlHelper.GetNodeAttr(loggerNode, "targets").ToLower() + ",";
                if (!string.IsNullOrEmpty(targetName) && targetsList.Contains("," + targetName + ","))
                {
                    this.AddTarget(target);
                }
            }
        }

        #region **********公共方法**********

        /// <summary>
        /// 为Logger添加TgargetList
        /// </summary>
        public void AddTarget(ITarget target)
        {
            TargetHelper.AddTarget(this.TargetList, target);
        }

        /// <summary>
        /// 设置此级别的允许
        /// </summary>
        private void SetLevelEnabled(string level)
        {
            // The match ignores case. "all" turns on all six flags, and any other value changes
            // nothing.
            switch (level.ToLower())
            {
                case "trace":
                    this._IsTraceEnabled = true;
                    break;
                case "debug":
                    this._IsDebugEnabled = true;
                    break;
                case "info":
                    this._IsInfoEnabled = true;
                    break;
                case "warn":
                    this._IsWarnEnabled = true;
                    break;
                case "error":
                    this._IsErrorEnabled = true;
                    break;
                case "fatal":
                    this._IsFatalEnabled = true;
                    break;
                case "all":
                    this._IsTraceEnabled = true;
                    this._IsDebugEnabled = true;
                    this._IsInfoEnabled = true;
                    this._IsWarnEnabled = true;
                    this._IsErrorEnabled = true;
                    this._IsFatalEnabled = true;
                    break;
                default:
                    break;
            }
        }

        #endregion
    }
}
