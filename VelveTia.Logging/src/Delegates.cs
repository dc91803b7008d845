namespace VelveTia.Logging
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using VelveTia.Logging.Config;
    using VelveTia.Logging.Counter;
    using VelveTia.Logging.Entity;
    using VelveTia.Logging.Queue;
    using VelveTia.Logging.Target;

    /// <summary>
    /// 不带参数的委托
    /// </summary>
    public delegate void Action();

    /// <summary>
    /// 显示错误信息的委托
    /// </summary>
    /// <param name="ErrMsg"></param>
    public delegate void ShowErrMsg(string ErrMsg);

    /// <summary>
    /// 写入内存流的委托
    /// </summary>
    /// <param name="content">内容</param>
    /// <param name="sw">流</param>
    internal delegate void FileLog_UseStringDelegate(string content, StreamWriter sw);

    /// <summary>
    /// 发送邮件的委托
    /// </summary>
    /// <param name="Header">标题</param>
    /// <param name="HtmlBody">内容</param>
    /// <param name="LogMail">送邮箱</param>
    /// <param name="FromMail">发送邮箱</param>
    /// <param name="EMailServer">邮件服务器</param>
    /// <param name="EMailUserName">邮件账号</param>
    /// <param name="EMailPassWord">邮件密码</param>
    internal delegate void EMailLogDelegate(string Header, string HtmlBody, string LogMail, string FromMail, string EMailServer, string EMailUserName, string EMailPassWord);

    /// <summary>
    /// 日志写入类型
    /// </summary>
    public enum LogWriteType : int
    {
        /// <summary>
        /// 不写入
        /// </summary>
        None = 1,

        /// <summary>
        /// 文件
        /// </summary>
        File = 2,

        /// <summary>
        /// 事件日志
        /// </summary>
        EventLog = 4,

        /// <summary>
        /// 邮件
        /// </summary>
        EMail = 8,

        /// <summary>
        /// 数据库
        /// </summary>
        DataBase = 16,

        /// <summary>
        /// 全部
        /// </summary>
        All = 32,
    }
}
