/*
 * Writes log entries to the Windows event log through a lazily created EventLog. Settings come
 * either from XML node attributes or from strings. The shared settings go to InitBaseProperty with
 * the type "EventLog", while log name, machine name and source stay here. WriteTo passes each
 * value through the base cache check and writes only when that check says it is time, preferring
 * the accumulated CacheString; StrongWriteCache flushes whatever is cached.
 */
namespace VelveTia.Logging.Target
{
    using System.Diagnostics;
    using System.Xml;
    using VelveTia.Logging.Layout;

    /// <summary>
    /// 事件目标
    /// </summary>
    public class EventTarget : TargetBase, ITarget
    {
        /// <summary>
        /// logname:将日志输出到指定的事件目志，为空则写到Application
        /// </summary>
        private string _LogName;

        /// <summary>
        /// machinename:指定远程计算机的名称,如果当前计算机则值为".";
        /// </summary>
        private string _MachineName;

        /// <summary>
        /// source:设置或获取用于注册事件源，以向本地计算机或远程计算机
        /// </summary>
        private string _Source;

        /// <summary>
        /// 目标写入器
        /// </summary>
        private EventLog _TargetWriter;

        /// <summary>
        /// 事件目标
        /// </summary>
        /// <param name="node"></param>
        public EventTarget(XmlNode node)
            : this(XmlHelper.GetNodeAttr(node, "name")
                , XmlHelper.GetNodeAttr(node, "islog")
                , XmlHelper.GetNodeAttr(node, "isasyn")
                , XmlHelper.GetNodeAttr(node, "layout")
                , XmlHelper.GetNodeAttr(node, "LimitLogSize")
                , XmlHelper.GetNodeAttr(node, "LimitLogCount")
                , XmlHelper.GetNodeAttr(node, "LimitLogTimeTick")
                , XmlHelper.GetNodeAttr(node, "logname")
                , XmlHelper.GetNodeAttr(node, "machinename")
                , XmlHelper.GetNodeAttr(node, "source")
                )
        {
        }

        /// <summary>
        /// 事件目标
        /// </summary>
        /// <param name="name">名称</param>
        /// <param name="isLog">是否被记录，默认为true</param>
        /// <param name="isAsyn">是否异步写日志配置</param>
        /// <param name="layout">布局</param>
        /// <param name="limitLogSize">达到多少G记录错误日志配置</param>
        /// <param name="limitLogCount">达到多少条则记录错误日志配置</param>
        /// <param name="limitLogTimeTick">达到多少时间TIck则记录错误日志配置</param>
        /// <param name="logName">日志名称:将日志输出到指定的事件目志，为空则写到Application</param>
        /// <param name="machineName">计算机名称:指定远程计算机的名称,如果当前计算机则值为".";</param>
        /// <param name="source">来源:设置或获取用于注册事件源，以向本地计算机或远程计算机;</param>
        public EventTarget(string name,string isLog, string isAsyn, string layout,
            string limitLogSize, string limitLogCount, string limitLogTimeTick,
            string logName, string machineName, string source)
        {
            InitBaseProperty(name, isLog, isAsyn, TargetConst.EventLog, layout, "",
                limitLogSize, limitLogCount, limitLogTimeTick);
            _LogName = logName;//为空时则写到Application
            _MachineName = machineName;
            _Source = source;
        }

        /// <summary>
        /// 日志名称:将日志输出到指定的事件目志，为空则写到Application
        /// </summary>
        public string LogName
        {
            get { return _LogName; }
            set { _LogName = value; }
        }

        /// <summary>
        /// 计算机名称:指定远程计算机的名称,如果当前计算机则值为".";
        /// </summary>
        public string MachineName
        {
            get { return _MachineName; }
            set { _MachineName = value; }
        }

        /// <summary>
        /// 来源:设置或获取用于注册事件源，以向本地计算机或远程计算机;
        /// </summary>
        public string Source
        {
            get { return _Source; }
            set { _Source = value; }
        }

        /// <summary>
        /// 目标写入器
        /// </summary>
        public EventLog TargetWriter
        {
            get
            {
                // Setting TargetWriter to null makes the next read build a fresh writer from the
                // current LogName, MachineName and Source.
                if (_TargetWriter == null)
                {
                    CreateWriter();
                }

                return _TargetWriter;
            }
            set { _TargetWriter = value; }
        }

        /// <summary>
        /// 创建写入器
        /// </summary>
        private void CreateWriter()
        {
            // Each non-empty setting is expanded through LayoutParser.CompileLayout once, when the
            // writer is built, so changing LogName, MachineName or Source later has no effect on
            // an existing writer.
            _TargetWriter = new EventLog();

            //如果目标日志名称为空，Log默认为Application
            if (!string.IsNullOrEmpty(_LogName))
            {
                _TargetWriter.Log = LayoutParser.CompileLayout(_LogName);
            }

            //如果目标机器名称不为空
            if (!string.IsNullOrEmpty(_MachineName))
            {
                // An empty machine name leaves the EventLog default, the local computer.
                _TargetWriter.MachineName = LayoutParser.CompileLayout(_MachineName);
            }

            if (!string.IsNullOrEmpty(_Source))
            {
                _TargetWriter.Source = LayoutParser.CompileLayout(_Source);
            }
        }

        /// <summary>
        /// 写入
        /// </summary>
        /// <param name="logValue">写入的值</param>
        public void WriteTo(string logValue, string layout)
        {
            // When IsLog is false, nothing is cached, written or counted.
            if (IsLog)
            {
                lock (LockObj)
                {
                    string outMessage;//输出原始的日志

                    // CheckLogCache decides whether to write now. When it returns true, any
                    // accumulated CacheString replaces the single outMessage so cached entries go
                    // out as one event entry, and the cache is then cleared.
                    if (CheckLogCache(logValue, layout, out outMessage))
                    {
                        if (CacheString.Length > 0)
                        {
                            outMessage = CacheString.ToString();
                        }

                        TargetWriter.WriteEntry(outMessage);
                        RemoveCache();
                    }

                    //设置一次写日志的次数
                    Monitor.SetCount(this);
                }
            }
        }

        /// <summary>
        /// 当应用程序池回收时，则强行写入缓存到日志
        /// </summary>
        public void StrongWriteCache()
        {
            // Unlike WriteTo, this does not check IsLog, and it writes only when the cache holds
            // text.
            lock (LockObj)
            {
                if (CacheString.Length > 0)
                {
                    TargetWriter.WriteEntry(CacheString.ToString());
                    RemoveCache();
                }
            }
        }
    }
}
