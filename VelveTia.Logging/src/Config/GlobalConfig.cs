/*
 * Holds the global switches of the logging library, read from attributes of the root configuration
 * node, with logging and auto-reload on by default.
 */
using System;
using System.Xml;

namespace VelveTia.Logging.Config
{
    /// <summary>
    /// 整个日志实收的环境信息
    /// </summary>
    public class GlobalConfig
    {
        /// <summary>
        /// 是否抛出异常，如果设为true，则当日志发生异常时，将会抛出异常;
        /// 如果为false，则当日志发生异常时，不抛出异常。 
        /// 默认情况下为false
        /// </summary>
        public bool ThrowException { get; set; }

        /// <summary>
        /// 是否输出日志，如果设为true，则输出日志，否则不输出，默认为true
        /// </summary>
        public bool IsLog { get; set; }
        /// <summary>
        /// 记录日志的模式是异步还是同步,如果设为true，则异步，false为同步（默认同步）
        /// </summary>
        public bool IsAsyn { get; set; }
        /// <summary>
        /// 日志配置文件改变时，是否自动重新加载,true为重新加载日志设置，false不重新加载(默认重新加载)
        /// </summary>
        public bool AutoReload { get; set; }
        /// <summary>
        /// 是否启动调试窗口标志
        /// </summary>
        public bool IsStartDebugConsole { get; set; }

        /// <summary>
        /// Chains to the parameterless constructor so that the defaults still apply when node is
        /// null.
        /// </summary>
        public GlobalConfig(XmlNode node)
            : this()
        {
            if (node != null)
            {
                // ThrowException, IsAsyn and StartDebugConsole turn on only for the value true in
                // any letter case, such as TRUE. IsLog and AutoReload turn off only for false, so
                // an empty or misspelled value leaves them on.
                this.ThrowException = (XmlHelper.GetNodeAttr(node, "ThrowException").ToLower() == "true") ? true : false;
                this.IsAsyn = (XmlHelper.GetNodeAttr(node, "IsAsyn").ToLower() == "true") ? true : false;
                this.IsLog = (XmlHelper.GetNodeAttr(node, "IsLog").ToLower() == "false") ? false : true;
                this.AutoReload = (XmlHelper.GetNodeAttr(node, "AutoReload").ToLower() == "false") ? false : true;

                this.IsStartDebugConsole = (XmlHelper.GetNodeAttr(node, "StartDebugConsole").ToLower() == "true") ? true : false;
                // As a side effect, the lowercased InnerLogPath attribute sets the directory of
                // the internal log file.
                InnerLogger.InitFileInfo(XmlHelper.GetNodeAttr(node, "InnerLogPath").ToLower());
            }
        }

        public GlobalConfig()
        {
            //默认输出日志，并自动重新加载
            this.IsLog = true;
            this.AutoReload = true;
        }
    }
}
