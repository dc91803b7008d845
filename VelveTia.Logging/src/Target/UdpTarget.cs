/*
 * Sends log text as UDP datagrams to a configured IPv4 address and port. The XML constructor reads
 * attributes into the string constructor. That constructor sets the shared TargetBase state,
 * stores the remote address, port and body encoding, and immediately builds the socket, endpoint
 * and encoder. WriteTo runs each entry through the base cache logic and sends either the entry or
 * the whole cache as one datagram. StrongWriteCache sends any cached text. Both methods hold
 * LockObj.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using VelveTia.Logging.Layout;

namespace VelveTia.Logging.Target
{
    /// <summary>
    /// Udp存储目标类型
    /// </summary>
    public class UdpTarget : TargetBase, ITarget
    {
        #region 构造函数
        /// <summary>
        /// 创建一个新的Udp存储目标
        /// </summary>
        /// <param name="node"></param>
        internal UdpTarget(XmlNode node)
            : this(
                XmlHelper.GetNodeAttr(node, "name"),
                XmlHelper.GetNodeAttr(node, "islog"),
                XmlHelper.GetNodeAttr(node, "isasyn"),
                XmlHelper.GetNodeAttr(node, "layout"),
                XmlHelper.GetNodeAttr(node, "encode"),
                XmlHelper.GetNodeAttr(node, "LimitLogSize"),
                XmlHelper.GetNodeAttr(node, "LimitLogCount"),
                XmlHelper.GetNodeAttr(node, "LimitLogTimeTick"),
                XmlHelper.GetNodeAttr(node, "remoteip"),
                XmlHelper.GetNodeAttr(node, "remoteport"),
                XmlHelper.GetNodeAttr(node, "bodyencoding")
                )
        {

        }
        /// <summary>
        /// 创建一个新的Udp存储目标
        /// </summary>
        internal UdpTarget(string name, string isLog, string isAsyn, string layout, string encode, string limitLogSize, string limitLogCount, string limitLogTimeTick,
            string remoteIP, string remotePort, string bodyEncoding)
        {
            InitBaseProperty(name, isLog, isAsyn, TargetConst.Udp, layout, encode, limitLogSize, limitLogCount, limitLogTimeTick);//初始化基类
            // The body encoding is separate from the base Encode setting and defaults to utf-8;
            // datagrams are built with this encoding, not with Encode.
            this._SBodyEncoding = string.IsNullOrEmpty(bodyEncoding) ? "utf-8" : bodyEncoding;
            this._RemoteIP = remoteIP;
            // A missing port becomes 0; non-numeric text makes int.Parse throw.
            this._RemotePort = string.IsNullOrEmpty(remotePort) ? 0 : int.Parse(remotePort);

            // The writer is built eagerly, so an empty or malformed remoteip makes IPAddress.Parse
            // throw and the target cannot be constructed.
            CreateWriter();
        }
        #endregion

        #region 成员变量
        /// <summary>
        /// 要发送到的IP
        /// </summary>
        private string _RemoteIP;

        /// <summary>
        /// Body部分编码 
        /// </summary>
        private string _SBodyEncoding;

        /// <summary>
        /// 要发送到的端口
        /// </summary>
        private int _RemotePort;

        /// <summary>
        /// Udp SOCKET
        /// </summary>
        private Socket _TargetWriter;

        /// <summary>
        /// Udp发送EndPoint
        /// </summary>
        private EndPoint _RemotePoint;

        /// <summary>
        /// Body部分编码
        /// </summary>
        private Encoding _BodyEncoding;
        #endregion

        #region 属性

        /// <summary>
        /// 要发送到的IP
        /// </summary>
        public string RemoteIP
        {
            get
            {
                return _RemoteIP;
            }
            set
            {
                _RemoteIP = value;
            }
        }

        /// <summary>
        /// Body部分编码
        /// </summary>
        public string SBodyEncoding
        {
            get
            {
                return _SBodyEncoding;
            }
            set
            {
                _SBodyEncoding = value;
            }
        }

        /// <summary>
        /// 要发送到的端口
        /// </summary>
        public int RemotePort
        {
            get
            {
                return _RemotePort;
            }
            set
            {
                _RemotePort = value;
            }
        }

        /// <summary>
        /// Udp SOCKET
        /// </summary>
        public Socket TargetWriter
        {
            get
            {
                // The constructor already calls CreateWriter, so this branch runs only if
                // TargetWriter was set to null afterwards. It then also rebuilds the endpoint and
                // the encoding from the current properties.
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
        /// Udp发送EndPoint
        /// </summary>
        public EndPoint RemotePoint
        {
            get
            {
                return _RemotePoint;
            }
            set
            {
                _RemotePoint = value;
            }
        }

        /// <summary>
        /// Body部分编码
        /// </summary>
        public Encoding BodyEncoding
        {
            get
            {
                return _BodyEncoding;
            }
            set
            {
                _BodyEncoding = value;
            }
        }
        #endregion

        #region 方法
        /// <summary>
        /// 创建写入器
        /// </summary>
        private void CreateWriter()
        {

            // InterNetwork with Dgram and Udp gives an IPv4 UDP socket with no connect step; each
            // send names its own destination.
            this._TargetWriter = new Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);
            // IPAddress.Parse accepts only a literal address, not a host name.
            this._RemotePoint = new IPEndPoint(IPAddress.Parse(this.RemoteIP), this.RemotePort);
            // An unknown encoding name makes Encoding.GetEncoding throw ArgumentException.
            this._BodyEncoding = Encoding.GetEncoding(this.SBodyEncoding);
        }

        /// <summary>
        /// 写入日志
        /// </summary>
        /// <param name="logValue">日志记录</param>
        public void WriteTo(string logValue, string layout)
        {
            // With IsLog off the entry is discarded: it is not cached, sent or counted.
            if (this.IsLog)//如果当前目标允许写入信息 则写入
            {
                string logContent = "";
                byte[] msg;
                lock (this.LockObj)
                {
                    if (this.CheckLogCache(logValue, layout, out logContent))//拿到Layout处理后的日志  判断是否强制写入  如果为true 那么强制写入所有日志
                    {
                        if (this.CacheString.Length > 0)//如果缓存不为空 则换成异步写入内容
                        {
                            logContent = this.CacheString.ToString();
                        }
                        // The whole text, whether one entry or the entire cache, becomes a single
                        // datagram, so its encoded size must fit in one UDP datagram. LimitLogSize
                        // counts characters, not bytes.
                        msg = this.BodyEncoding.GetBytes(logContent);
                        // SendTo runs on the shared socket inside the lock; if it throws,
                        // RemoveCache is skipped and the cache is kept.
                        this.TargetWriter.SendTo(msg, msg.Length, SocketFlags.None,this.RemotePoint);//令Socket发送此信息
                        //清除缓存
                        this.RemoveCache();
                    }
                    // Monitor.SetCount runs for every entry accepted while IsLog is on, whether it
                    // was sent or is still cached.
                    Monitor.SetCount(this);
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
                //如果缓存不为空 则发送缓存内容
                if (this.CacheString.Length > 0)
                {
                    // The buffered text is sent as a single datagram, as in WriteTo; an empty
                    // cache sends nothing.
                    byte[] msg = this.BodyEncoding.GetBytes(this.CacheString.ToString());
                    this.TargetWriter.SendTo(msg, msg.Length, SocketFlags.None, this.RemotePoint);
                    this.RemoveCache();
                }
            }
        }

        #endregion
    }
}
