/*
 * Builds the in-memory logging setup from one XML configuration node. The constructor reads it in
 * a fixed order: the Global settings, the target definitions, the custom variables, the loggers,
 * the per-second counters and the queues. Each step fills its own pool, which later callers read
 * through the public getters. Loggers are built against the target list that was already parsed,
 * so targets must be loaded first. If a step throws, the pools keep whatever the earlier steps
 * stored. The error is logged and handed to Unity.CreateException. UnLoadLogPoolConfig empties all
 * the pools at once.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using VelveTia.Logging.Target;
using VelveTia.Logging.Counter;
using VelveTia.Logging.Queue;

namespace VelveTia.Logging.Config
{
    /// <summary>
    /// XmlLogPoolConfig
    /// </summary>
    public class XmlLogPoolConfig
    {
        /// <summary>
        /// Loggers keyed by their lowercased "name" attribute. When a name appears more than once,
        /// the last definition replaces the earlier ones.
        /// </summary>
        private Dictionary<string, Logger> _LoggerPool = new Dictionary<string, Logger>();
        /// <summary>
        /// Custom variables keyed as "{name}" in lower case, mapped to their raw "value" attribute.
        /// </summary>
        private Dictionary<string, string> _VariablePool = new Dictionary<string, string>();
        /// <summary>
        /// Every named target in document order. Logger and LoggerLevel pick their targets from
        /// this list by name.
        /// </summary>
        private List<ITarget> _AllTargetList = new List<ITarget>();
        /// <summary>
        /// Counters and queues are keyed by lowercased name. CounterFactory.GetCounter reads and
        /// adds to the counter pool at runtime as well.
        /// </summary>
        private Dictionary<string, Counter.Counter> _CounterPool = new Dictionary<string, Counter.Counter>();
        private Dictionary<string, VelveTia.Logging.Queue.Queue> _QueuePool = new Dictionary<string, VelveTia.Logging.Queue.Queue>();
        /// <summary>
        /// Stays null when no Global node was parsed until the GlobalConfig getter first creates a
        /// default instance.
        /// </summary>
        private GlobalConfig _GlobalConfig;
        /// <summary>
        /// The raw Targets/target nodes from the last configuration, kept alongside the built
        /// target objects.
        /// </summary>
        public XmlNodeList AllTargetXmlNodeList;

        /// <summary>
        /// XmlLogPoolConfig
        /// </summary>
        public XmlLogPoolConfig() { }

        /// <summary>
        /// XmlLogPoolConfig
        /// </summary>
        public XmlLogPoolConfig(XmlNode configNode)
            : this(configNode, string.Empty)
        {

        }

        /// <summary>
        /// XmlLogPoolConfig
        /// </summary>
        public XmlLogPoolConfig(XmlNode configNode, string configFile)
        {
            // Global is parsed first, so its "New Begin" banner and run GUID are logged before the
            // messages of the other steps. Targets must come before Loggers, because Logger
            // resolves target names against AllTargetList.
            try
            {
                //初始化全局配置
                ConfigureGlobalConfigFromXml(configNode.SelectSingleNode("Global"));
                //日志目标
                AllTargetXmlNodeList = configNode.SelectNodes("Targets/target");
                // An empty node list passes the null check, so a missing Targets section logs
                // success with TargetsCount=0 and leaves every logger without targets.
                ConfigureAllTargetsFromXml(AllTargetXmlNodeList);
                //日志自定义变量
                ConfigVariableFromXml(configNode.SelectNodes("Variable/var"));
                //日志Logger
                ConfigureLoggersFromXml(configNode.SelectNodes("Loggers/Logger"));
                //每秒日志记录数
                ConfigureCountersFromXml(configNode.SelectNodes("Counters/Counter"));
                //队列
                ConfigureQueuesFromXml(configNode.SelectNodes("Queues/Queue"));
            }
            catch (Exception ex)
            {
                // The catch wraps all six steps. A failure in, say, the logger step leaves the
                // targets and variables already loaded, while the counter and queue pools stay as
                // they were.
                InnerLogger.Warn("基于配置文件初始化日志组件失败 [EX=" + ex.ToString() + "]");
                //实例化自定义异常
                Unity.CreateException(ex.Message, ex);
            }
        }

        /// <summary>
        /// 自定义整合变量池
        /// </summary>
        public Dictionary<string, string> VariablePool
        {
            get { return _VariablePool; }
        }

        /// <summary>
        /// 日志目标池
        /// </summary>
        public List<ITarget> AllTargetList
        {
            get { return _AllTargetList; }
        }

        /// <summary>
        /// 日志对象池
        /// </summary>
        public Dictionary<string, Logger> LoggerPool
        {
            get { return _LoggerPool; }
        }

        /// <summary>
        /// 日志记录数计数器
        /// </summary>
        public Dictionary<string, VelveTia.Logging.Counter.Counter> CounterPool
        {
            get { return _CounterPool; }
        }

        /// <summary>
        /// 队列池
        /// </summary>
        public Dictionary<string, VelveTia.Logging.Queue.Queue> QueuePool
        {
            get { return _QueuePool; }
        }

        /// <summary>
        /// 全局配置
        /// </summary>
        public GlobalConfig GlobalConfig
        {
            get
            {
                // When no Global section was configured, callers such as Logger.WriteLog still get
                // an object, created with the parameterless GlobalConfig constructor on first
                // read.
                if (_GlobalConfig == null)
                {
                    _GlobalConfig = new GlobalConfig();
                }
                return _GlobalConfig;
            }
            set { _GlobalConfig = value; }
        }

        /// <summary>
        /// Xml解析ConfigVariable
        /// </summary>
        private void ConfigVariableFromXml(XmlNodeList nodeList)
        {
            if (nodeList != null)
            {
                string key = string.Empty;
                foreach (XmlNode item in nodeList)
                {
                    // The name is lowercased and wrapped in braces, so name="AppName" value="x" is
                    // stored as "{appname}" -> "x". Repeated names overwrite through the indexer.
                    key = "{" + XmlHelper.GetNodeAttr(item, "name").ToLower() + "}";
                    this._VariablePool[key] = XmlHelper.GetNodeAttr(item, "value");
                }
                InnerLogger.Info("初始化自定义变量成功 [VariableCount=" + this.VariablePool.Count + "]");
            }
            else
            {
                InnerLogger.Warn("初始化自定义变量失败 [EX=未发现Variable/var配置项!]");
            }
        }

        /// <summary>
        /// Xml解析ConfigureAllTargets
        /// </summary>
        private void ConfigureAllTargetsFromXml(XmlNodeList nodeList)
        {
            if (nodeList != null)
            {
                string name = string.Empty;
                foreach (XmlNode item in nodeList)
                {
                    // Targets whose name attribute is empty are skipped entirely, because loggers
                    // select targets by name and could never refer to them.
                    name = XmlHelper.GetNodeAttr(item, "name").ToLower();
                    if (!string.IsNullOrEmpty(name))
                    {
                        this._AllTargetList.Add(TargetHelper.ConvertXmlToTarget(item));
                    }
                }
                InnerLogger.Info("初始化日志目标成功 [TargetsCount=" + this.AllTargetList.Count + "]");
            }
            else
            {
                InnerLogger.Warn("初始化日志目标失败 [EX=未发现Targets/target配置项!]");
            }
        }

        /// <summary>
        /// Xml解析ConfigureLoggers
        /// </summary>
        private void ConfigureLoggersFromXml(XmlNodeList nodeList)
        {
            if ((nodeList != null) && (nodeList.Count > 0))
            {
                string loggerName = string.Empty;
                foreach (XmlNode item in nodeList)
                {
                    loggerName = XmlHelper.GetNodeAttr(item, "name").ToLower();
                    // Replacing through the indexer means that a later Logger node with the same
                    // name, compared without regard to case, discards the earlier one.
                    if (this._LoggerPool.ContainsKey(loggerName))
                    {
                        this._LoggerPool[loggerName] = new Logger(item, this.AllTargetList);
                    }
                    else
                    {
                        this._LoggerPool.Add(loggerName, new Logger(item, this.AllTargetList));
                    }
                }
                InnerLogger.Info("初始化日志对象成功 [LoggersCount=" + this.LoggerPool.Count + "]");
            }
            else
            {
                InnerLogger.Warn("初始化日志对象失败 [EX=未发现Loggers/Logger配置项!]");
            }
        }

        /// <summary>
        /// Xml解析ConfigureGlobalConfig
        /// </summary>
        private void ConfigureGlobalConfigFromXml(XmlNode node)
        {
            if (node != null)
            {
                // GlobalConfig is replaced only when a Global node exists. Otherwise the getter's
                // lazy default is used.
                _GlobalConfig = new GlobalConfig(node);
                InnerLogger.Info("*******************New Begin***********************");
                InnerLogger.Info("VelveTia.Logging初始化配置开始[" + LoggerGlobal.GlobalGUID + "]");
                InnerLogger.Info("初始化全局配置对象成功");
            }
            else
            {
                InnerLogger.Info("初始化全局配置对象失败 [EX=未发现Global配置项!]");
            }
        }

        /// <summary>
        /// Xml解析ConfigureCounters
        /// </summary>
        private void ConfigureCountersFromXml(XmlNodeList nodeList)
        {
            if ((nodeList != null) && (nodeList.Count > 0))
            {
                string counterName = string.Empty;
                // TryParse sets period to 0 when parsing fails, and the check below turns any
                // result of 0 or less into 3. For example, "abc" and "-5" both give 3, while "10"
                // stays 10.
                int period = 3;
                foreach (XmlNode item in nodeList)
                {
                    counterName = XmlHelper.GetNodeAttr(item, "name").ToLower();
                    int.TryParse(XmlHelper.GetNodeAttr(item, "collectperiod"), out period);
                    if(period <= 0)
                    {
                        period = 3;
                    }
                    if (this._CounterPool.ContainsKey(counterName))
                    {
                        this._CounterPool[counterName] = new VelveTia.Logging.Counter.Counter(counterName, period);
                    }
                    else
                    {
                        this._CounterPool.Add(counterName, new VelveTia.Logging.Counter.Counter(counterName, period));
                    }
                }
                InnerLogger.Info("初始化Counter对象成功 [CountersCount=" + this.CounterPool.Count + "]");
            }
            else
            {
                InnerLogger.Warn("初始化Counter对象失败 [EX=未发现Counters/Counter配置项!]");
            }
        }

        /// <summary>
        /// 初始化队列
        /// </summary>
        /// <param name="nodeList"></param>
        private void ConfigureQueuesFromXml(XmlNodeList nodeList)
        {
            if ((nodeList != null) && (nodeList.Count > 0))
            {
                string queueName = string.Empty;
                foreach (XmlNode item in nodeList)
                {
                    // Queues take only a name. A duplicate name creates a new Queue that replaces
                    // the earlier instance.
                    queueName = XmlHelper.GetNodeAttr(item, "name").ToLower();
                    if (this._QueuePool.ContainsKey(queueName))
                    {
                        this._QueuePool[queueName] = new VelveTia.Logging.Queue.Queue(queueName);
                    }
                    else
                    {
                        this._QueuePool.Add(queueName, new VelveTia.Logging.Queue.Queue(queueName));
                    }
                }
                InnerLogger.Info("初始化Queue对象成功 [QueuesCount=" + this.QueuePool.Count + "]");
            }
            else
            {
                InnerLogger.Warn("初始化Queue对象失败 [EX=未发现Queues/Queue配置项!]");
            }
        }

        /// <summary>
        /// 释放日志目标资源
        /// </summary>
        public void UnLoadLogPoolConfig()
        {
            // Only the five pools are emptied. GlobalConfig and AllTargetXmlNodeList keep their
            // values.
            this.VariablePool.Clear();
            this.AllTargetList.Clear();
            this.LoggerPool.Clear();
            this.CounterPool.Clear();
            this.QueuePool.Clear();
        }
    }
}
