namespace VelveTia.Logging.Target
{
    /// <summary>
    /// 写入目标常量
    /// </summary>
    internal class TargetConst
    {
        /// <summary>
        /// 文件写入目标
        /// </summary>
        public const string File = "File";
        /// <summary>
        /// Email写入目标
        /// </summary>
        public const string EMail = "EMail";
        /// <summary>
        /// 事件日志写入目标
        /// </summary>
        public const string EventLog = "EventLog";
        /// <summary>
        /// Http写入目标
        /// </summary>
        public const string Http = "Http";
        /// <summary>
        /// MSMQ写入目标
        /// </summary>
        public const string MSMQ = "MSMQ";
        /// <summary>
        /// 即时输入目标
        /// </summary>
        public const string Trace = "Trace";
        /// <summary>
        /// Udp写入目标
        /// </summary>
        public const string Udp = "Udp";
    }
}
