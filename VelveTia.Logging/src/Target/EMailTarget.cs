/*
 * Sends log text as email over SMTP. The XML constructor reads attributes from a config node and
 * hands them to the string constructor, which also sets up the shared TargetBase state. The SMTP
 * client and the mail message are built together, lazily, on first access to TargetWriter or
 * Message, and are then reused for every send. WriteTo routes each entry through the base cache
 * logic and mails either the single entry or the accumulated cache. StrongWriteCache mails
 * whatever is cached. Both methods hold the target's LockObj.
 */
using System;
using System.Net.Mail;
using System.Net;
using System.Text;
using System.Xml;
using VelveTia.Logging.Layout;

namespace VelveTia.Logging.Target
{
    /// <summary>
    /// Email存储目标类型
    /// </summary>
    public class EMailTarget : TargetBase, ITarget
    {
        #region 构造函数
        /// <summary>
        /// 创建一个新的Email存储目标
        /// </summary>
        /// <param name="node"></param>
        internal EMailTarget(XmlNode node)
            : this(
                XmlHelper.GetNodeAttr(node, "name"),
                XmlHelper.GetNodeAttr(node, "islog"),
                XmlHelper.GetNodeAttr(node, "isasyn"),
                XmlHelper.GetNodeAttr(node, "layout"),
                XmlHelper.GetNodeAttr(node, "encode"),
                XmlHelper.GetNodeAttr(node, "LimitLogSize"),
                XmlHelper.GetNodeAttr(node, "LimitLogCount"),
                XmlHelper.GetNodeAttr(node, "LimitLogTimeTick"),
                XmlHelper.GetNodeAttr(node, "frommail"),
                XmlHelper.GetNodeAttr(node, "mailserver"),
                XmlHelper.GetNodeAttr(node, "mailaccount"),
                XmlHelper.GetNodeAttr(node, "mailpassword"),
                XmlHelper.GetNodeAttr(node, "tomail"),
                XmlHelper.GetNodeAttr(node, "subject"),
                XmlHelper.GetNodeAttr(node, "isbodyhtml")
                )
        {

        }

        /// <summary>
        /// 创建一个新的Email存储目标
        /// </summary>
        internal EMailTarget(string name, string isLog, string isAsyn, string layout, string encode, string limitLogSize, string limitLogCount, string limitLogTimeTick,
            string fromMail, string mailServer, string mailAccount, string mailPassword, string toMail, string subject, string isBodyHtml)
        {
            // The base initialisation also sets Encode, which CreateWriter later uses as the name
            // of the body encoding.
            InitBaseProperty(name, isLog, isAsyn, TargetConst.EMail, layout, encode, limitLogSize, limitLogCount, limitLogTimeTick);//初始化基类
            this._FromMail = fromMail;
            this._MailServer = mailServer;
            this._MailAccount = mailAccount;
            this._MailPassword = mailPassword;
            this._ToMail = toMail;
            this._Subject = subject;
            // Only the text "true", in any letter case, turns on HTML bodies; any other value
            // gives plain text.
            this._IsBodyHtml = isBodyHtml.ToLower() == "true" ? true : false;
        }
        #endregion

        #region 成员变量
        /// <summary>
        /// 发件人地址
        /// </summary>
        private string _FromMail;

        /// <summary>
        /// SMTP服务器地址
        /// </summary>
        private string _MailServer;
        /// <summary>
        /// 邮箱账号
        /// </summary>
        private string _MailAccount;
        /// <summary>
        /// 密码
        /// </summary>
        private string _MailPassword;

        /// <summary>
        /// 收件人地址 多个地址用分号分割
        /// </summary>
        private string _ToMail;

        /// <summary>
        /// 邮件标题
        /// </summary>
        private string _Subject;

        /// <summary>
        /// 是否是HtmlMail
        /// </summary>
        private bool _IsBodyHtml;

        /// <summary>
        /// 目标写入器
        /// </summary>
        private SmtpClient _TargetWriter;

        /// <summary>
        /// 邮件对象
        /// </summary>
        private MailMessage _Message;

        #endregion

        #region 属性

        /// <summary>
        /// 发件人地址
        /// </summary>
        public string FromMail
        {
            get
            {
                return _FromMail;
            }
            set
            {
                _FromMail = value;
            }
        }

        /// <summary>
        /// SMTP服务器地址
        /// </summary>
        public string MailServer
        {
            get
            {
                return _MailServer;
            }
            set
            {
                _MailServer = value;
            }
        }

        /// <summary>
        /// 邮箱账号
        /// </summary>
        public string MailAccount
        {
            get
            {
                return _MailAccount;
            }
            set
            {
                _MailAccount = value;
            }
        }

        /// <summary>
        /// 密码
        /// </summary>
        public string MailPassword
        {
            get
            {
                return _MailPassword;
            }
            set
            {
                _MailPassword = value;
            }
        }
        /// <summary>
        /// 收件人地址 多个地址用分号分割
        /// </summary>
        public string ToMail
        {
            get
            {
                return _ToMail;
            }
            set
            {
                _ToMail = value;
            }
        }

        /// <summary>
        /// 邮件标题
        /// </summary>
        public string Subject
        {
            get
            {
                return _Subject;
            }
            set
            {
                _Subject = value;
            }
        }

        /// <summary>
        /// 是否是HtmlMail
        /// </summary>
        public bool IsBodyHtml
        {
            get
            {
                return _IsBodyHtml;
            }
            set
            {
                _IsBodyHtml = value;
            }
        }

        /// <summary>
        /// 目标写入器(只读)
        /// </summary>
        public SmtpClient TargetWriter
        {
            get
            {
                // CreateWriter replaces both the client and the message, so a null writer here
                // also causes a fresh message to be built, and the reverse holds in the Message
                // getter.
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
        /// 邮件对象
        /// </summary>
        public MailMessage Message
        {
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
            // The server, account, password, addresses and subject are each compiled as layouts
            // once, here, so a token such as {year} in the subject keeps the value it had when the
            // writer was first built.
            this._TargetWriter = new SmtpClient(LayoutParser.CompileLayout(this._MailServer));
            // Default credentials are turned off so that the NetworkCredential built from the
            // configured account and password is used for authentication.
            this._TargetWriter.UseDefaultCredentials = false; 
            this._TargetWriter.Credentials = new NetworkCredential(LayoutParser.CompileLayout(this._MailAccount), LayoutParser.CompileLayout(this._MailPassword));
            this._TargetWriter.DeliveryMethod = SmtpDeliveryMethod.Network;
            this._Message = new MailMessage(LayoutParser.CompileLayout(this._FromMail),LayoutParser.CompileLayout(this._ToMail));
            this._Message.Subject = LayoutParser.CompileLayout(this._Subject);
            this._Message.IsBodyHtml = this.IsBodyHtml;
            // Encoding.GetEncoding throws ArgumentException when the compiled Encode name is not a
            // known encoding, so a bad encode attribute surfaces on the first send.
            this._Message.BodyEncoding = Encoding.GetEncoding(LayoutParser.CompileLayout(this._Encode));
        }

        /// <summary>
        /// 写入日志
        /// </summary>
        /// <param name="logValue">日志记录</param>
        public void WriteTo(string logValue, string layout)
        {
            // When IsLog is false the entry is dropped entirely: it is neither cached nor counted
            // by Monitor.
            if (this.IsLog)//如果当前目标允许写入信息 则写入
            {
                string logContent = "";
                lock (this.LockObj)
                {
                    // CheckLogCache returns false while entries are still being buffered; in that
                    // case nothing is mailed and the entry stays in CacheString.
                    if (this.CheckLogCache(logValue, layout, out logContent))//拿到Layout处理后的日志  判断是否强制写入  如果为true 那么强制写入所有日志
                    {
                        // When caching is active the current entry has already been appended to
                        // CacheString, so sending the cache covers it too. With no limits set the
                        // cache stays empty and logContent is sent alone.
                        if (this.CacheString.Length > 0)//如果缓存不为空 则换成异步写入内容
                        {
                            logContent = this.CacheString.ToString();
                        }
                        // Reading Message here creates the message and the client if needed, which
                        // is why the next line can pass the field _Message directly.
                        this.Message.Body = logContent;
                        // The same MailMessage is reused, and only its Body changes between sends.
                        // If Send throws, RemoveCache is skipped and the cache is kept for the
                        // next attempt.
                        this.TargetWriter.Send(_Message);
                        //清除缓存
                        this.RemoveCache();
                    }
                    // Monitor.SetCount runs for every call with IsLog on, whether or not a mail
                    // went out.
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
                //如果缓存不为空 则换成异步写入内容
                if (this.CacheString.Length > 0)
                {
                    // This reuses the single message object in the same way as WriteTo; an empty
                    // cache sends nothing.
                    this.Message.Body = this.CacheString.ToString();
                    this.TargetWriter.Send(this.Message);
                    this.RemoveCache();
                }
            }
        }
        #endregion        
    }
}
