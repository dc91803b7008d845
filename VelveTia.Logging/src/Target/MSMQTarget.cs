/*
 * Sends log text to an MSMQ queue. The XML constructor reads the target's attributes into the
 * string constructor, which sets the shared TargetBase state plus the queue settings. The queue
 * and a template Message, whose formatter serialises strings as XML, are created together on first
 * use. WriteTo sends either the single entry or the accumulated cache as a new message labelled
 * with a fresh GUID. WriteObjectTo sends an MSMQProxEntity directly without caching, and
 * StrongWriteCache sends any cached text. All three methods hold LockObj.
 */
using System;
using System.Messaging;
using VelveTia.Logging.Layout;
using VelveTia.Logging.Entity;
using System.Xml;
using System.Xml.Serialization;

namespace VelveTia.Logging.Target
{
    /// <summary>
    /// MSMQ存储目标类型
    /// </summary>
    public class MSMQTarget : TargetBase, ITarget
    {
        /// <summary>
        /// CreateWriter sets both fields together. The template message is used only for its
        /// Formatter, and each send builds a new Message.
        /// </summary>
        private MessageQueue _TargetWriter;
        private Message _Message;

        #region 构造函数
        /// <summary>
        /// 创建一个新的默认MSMQ存储目标
        /// </summary>
        /// <param name="node"></param>
        internal MSMQTarget(XmlNode node)
            : this(
                XmlHelper.GetNodeAttr(node, "name"),
                XmlHelper.GetNodeAttr(node, "islog"),
                XmlHelper.GetNodeAttr(node, "isasyn"),
                XmlHelper.GetNodeAttr(node, "layout"),
                XmlHelper.GetNodeAttr(node, "encode"),
                XmlHelper.GetNodeAttr(node, "LimitLogSize"),
                XmlHelper.GetNodeAttr(node, "LimitLogCount"),
                XmlHelper.GetNodeAttr(node, "LimitLogTimeTick"),
                XmlHelper.GetNodeAttr(node, "path"),
                XmlHelper.GetNodeAttr(node, "queuename"),
                XmlHelper.GetNodeAttr(node, "usejournalqueue"),
                XmlHelper.GetNodeAttr(node, "issendstring")
                )
        {

        }

        /// <summary>
        /// 创建一个新的MSMQ存储目标
        /// </summary>
        internal MSMQTarget(string name, string isLog, string isAsyn, string layout, string encode, string limitLogSize, string limitLogCount, string limitLogTimeTick,
            string path, string queueName, string useJournalQueue, string isSendString)
        {
            InitBaseProperty(name, isLog, isAsyn, TargetConst.MSMQ, layout, encode, limitLogSize, limitLogCount, limitLogTimeTick);//初始化基类
            this.Path = path;
            this.QueueName = queueName;
            // Only "true", in any letter case, sets UseJournalQueue or IsSendString; any other
            // text gives false.
            this.UseJournalQueue = useJournalQueue.ToLower() == "true" ? true : false;
            this.IsSendString = isSendString.ToLower() == "true" ? true : false;



        }
        #endregion


        #region 属性

        /// <summary>
        /// 路径
        /// </summary>
        public string Path
        {
            get;
            set;
        }

        /// <summary>
        /// 队列名
        /// </summary>
        public string QueueName
        {
            get;
            set;
        }

        /// <summary>
        /// 是否开启日志模式
        /// </summary>
        public bool UseJournalQueue
        {
            get;
            set;
        }

        /// <summary>
        /// 消息格式化方式
        /// </summary>
        public string MessageFormatter
        {
            get;
            set;
        }

        /// <summary>
        /// 是否以字符串方式发送消息
        /// </summary>
        public bool IsSendString
        {
            get;
            set;
        }

        /// <summary>
        /// 目标写入器(只读)
        /// </summary>
        public MessageQueue TargetWriter
        {
            get
            {
                if (this._TargetWriter == null)
                {
                    CreateWriter();
                }
                return _TargetWriter;
            }
            set
            {
                _TargetWriter = value;
            }
        }

        /// <summary>
        /// MSMQ消息主体(只读)
        /// </summary>
        public Message Message
        {
            // Reading Message when it is null calls CreateWriter, which also replaces the queue
            // object.
            get
            {
                if (this._Message == null)
                {
                    CreateWriter();
                }
                return _Message;
            }
            set
            {
                _Message = value;
            }
        }
        #endregion

        #region 方法

        /// <summary>
        /// 创建写入器
        /// </summary>
        private void CreateWriter()
        {
            // Path is compiled as a layout once, so any token in it keeps the value it had when
            // the queue was first opened.
            string path = LayoutParser.CompileLayout(this.Path);
            this._TargetWriter = new MessageQueue(path);
            this._Message = new Message();
            // The formatter is declared for string bodies, which matches the text that WriteTo and
            // StrongWriteCache send.
            _Message.Formatter = new XmlMessageFormatter(new Type[] { typeof(string) });
        }

        /// <summary>
        /// 写入日志
        /// </summary>
        /// <param name="logValue">日志记录</param>
        public void WriteTo(string logValue, string layout)
        {
            if (this.IsLog)//如果当前目标允许写入信息 则写入
            {
                string logContent = "";
                lock (this.LockObj)
                {
                    if (this.CheckLogCache(logValue, layout, out logContent))//拿到Layout处理后的日志  判断是否强制写入  如果为true 那么强制写入所有日志
                    {
                        // When caching is active the cache already holds this entry; with no
                        // limits set it stays empty and logContent is sent alone. Each message
                        // carries a new GUID as its label.
                        if (this.CacheString.Length > 0)//如果缓存不为空 则换成异步写入内容
                        {
                            logContent = this.CacheString.ToString();
                        }
                        //把协议包发送出去
                        this.TargetWriter.Send(new Message(logContent, this.Message.Formatter), Guid.NewGuid().ToString());
                        //清除缓存
                        this.RemoveCache();
                    }
                    // Monitor.SetCount is called for every accepted entry, whether it was sent or
                    // is still cached.
                    Monitor.SetCount(this);
                }

            }
        }

        /// <summary>
        /// 以MSMQProxEntity实体写入日志
        /// </summary>
        /// <param name="logValue"></param>
        public void WriteObjectTo(MSMQProxEntity logValue)
        {
            // This path skips CheckLogCache and Monitor.SetCount, so objects are never cached,
            // laid out or counted.
            if (this.IsLog)//如果当前目标允许写入信息 则写入
            {
                lock (this.LockObj)
                {
                    // The template's formatter is replaced with one for MSMQProxEntity and stays
                    // that way, so later WriteTo and StrongWriteCache sends also use this
                    // formatter.
                    this.Message.Formatter = new XmlMessageFormatter(new Type[] { typeof(MSMQProxEntity) });
                    this.TargetWriter.Send(new Message(logValue, this.Message.Formatter), Guid.NewGuid().ToString());
                }
            }
        }

        /// <summary>
        /// 强制写入Cache日志
        /// </summary>
        public void StrongWriteCache()
        {
            lock (this.LockObj)
            {

                // The cached text is sent with the template's current formatter and no label; an
                // empty cache sends nothing.
                if (this.CacheString.Length > 0)//如果缓存不为空 则换成异步写入内容
                {
                    //把协议包发送出去
                    this.TargetWriter.Send(new Message(this.CacheString.ToString(), this.Message.Formatter));
                    //清除缓存
                    this.RemoveCache();
                }
            }
        }

        #endregion


    }
}
