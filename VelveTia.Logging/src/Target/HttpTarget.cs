/*
 * Posts log text to an HTTP endpoint as a single URL-encoded form field. Construction reads the
 * target's settings and defaults the field name to "log". WriteTo runs entries through the base
 * cache logic and posts either the entry or the whole cache. StrongWriteCache posts any cached
 * text. Both methods hold LockObj.
 */
using System.Text;
using System.Xml;
using System.Net;
using System.IO;
using System.Web;

namespace VelveTia.Logging.Target
{
    /// <summary>
    /// 利用Post发送日志到目标地址
    /// </summary>
    public class HttpTarget : TargetBase, ITarget
    {
        #region 构造函数
        /// <summary>
        /// 创建一个新的Http日志写入目标
        /// </summary>
        /// <param name="node"></param>
        internal HttpTarget(XmlNode node)
            : this(
                XmlHelper.GetNodeAttr(node, "name"),
                XmlHelper.GetNodeAttr(node, "islog"),
                XmlHelper.GetNodeAttr(node, "isasyn"),
                XmlHelper.GetNodeAttr(node, "layout"),
                XmlHelper.GetNodeAttr(node, "encode"),
                XmlHelper.GetNodeAttr(node, "LimitLogSize"),
                XmlHelper.GetNodeAttr(node, "LimitLogCount"),
                XmlHelper.GetNodeAttr(node, "LimitLogTimeTick"),
                XmlHelper.GetNodeAttr(node, "httpurl"),
                XmlHelper.GetNodeAttr(node, "httppara")
                )
        {

        }

        internal HttpTarget(string name, string isLog, string isAsyn, string layout, string encode, string limitLogSize, string limitLogCount, string limitLogTimeTick,
                    string httpUrl,string httpPara)
        {
            InitBaseProperty(name, isLog, isAsyn, TargetConst.Http, layout, encode, limitLogSize, limitLogCount, limitLogTimeTick);//初始化基类
            HttpUrl = httpUrl;
            // An empty or missing httppara gives the field name "log", so a body looks like
            // log=...
            HttpPara = string.IsNullOrEmpty(httpPara) ? "log" : httpPara;
            // An empty URL only logs a warning. The target is still created, and PostLog skips
            // each later post.
            if (string.IsNullOrEmpty(HttpUrl))
            {
                InnerLogger.Warn("HttpTarget[" + name + "] 初始化失败，检测到HttpUrl为空，无法完成初始化，请检查HttpUrl配置项");
            }
        }
        #endregion

        #region 属性
        /// <summary>
        /// Http服务地址
        /// </summary>
        public string HttpUrl
        {
            get;
            set;
        }

        /// <summary>
        /// Http传递的参数名，默认为log
        /// </summary>
        public string HttpPara
        {
            get;
            set;
        }
        #endregion
        #region 方法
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
                        if (this.CacheString.Length > 0)//如果缓存不为空 则换成异步写入内容
                        {
                            logContent = this.CacheString.ToString();
                        }
                        // If PostLog returns early because the URL is empty, RemoveCache still
                        // runs and the cached text is dropped. If the request throws, RemoveCache
                        // is skipped and the cache is kept.
                        this.PostLog(logContent);
                        //清除缓存
                        this.RemoveCache();
                    }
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
                    this.PostLog(this.CacheString.ToString());
                    this.RemoveCache();
                }
            }
        }

        /// <summary>
        /// Post日志
        /// </summary>
        /// <param name="logContent">日志内容</param>
        private void PostLog(string logContent)
        {
            if (string.IsNullOrEmpty(HttpUrl))
            {
                InnerLogger.Warn("HttpTarget[" + this.Name + "] WriteLog失败，检测到HttpUrl为空，请检查HttpUrl配置项");
                return;
            }
            // The Encode name sets both the URL-encoding and the byte encoding of the body.
            Encoding encoding = Encoding.GetEncoding(this.Encode);
            // For example, HttpPara "log" and content "a b&c" give "log=a+b%26c", because
            // UrlEncode turns spaces into + and escapes reserved characters.
            logContent = HttpPara + "=" + HttpUtility.UrlEncode(logContent, encoding); //Http传递的参数名，默认为log
            byte[] data = encoding.GetBytes(logContent);
            HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(HttpUrl);
            req.Method = "POST";
            req.ContentType = "application/x-www-form-urlencoded";
            // ContentLength is set to the byte count before the request stream is opened, and it
            // matches the bytes written next.
            req.ContentLength = data.Length;
            Stream stream = req.GetRequestStream();
            stream.Write(data, 0, data.Length);
            stream.Close();
            // The response is closed without being read; only its successful return matters. An
            // HTTP error status raises a WebException, which leaves this method.
            req.GetResponse().Close();
        }
        #endregion
    }
}
