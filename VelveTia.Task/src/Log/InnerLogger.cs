using System;

namespace VelveTia.Task.Log
{
    /// <summary>
    /// 内部日志，通过事件把任务消息交给使用者
    /// </summary>
    public class InnerLogger
    {
        /// <summary>
        /// Debug消息事件
        /// </summary>
        public event DebugLogEventHandler DebugLogEvent;

        /// <summary>
        /// Warn消息事件
        /// </summary>
        public event WarnLogEventHandler WarnLogEvent;

        /// <summary>
        /// Error消息事件
        /// </summary>
        public event ErrorLogEventHandler ErrorLogEvent;

        /// <summary>
        /// Debug
        /// </summary>
        /// <param name="info"></param>
        public void Debug(string info)
        {
            DebugLogEventHandler handler = DebugLogEvent;
            if (handler != null) { handler(info); }
        }

        /// <summary>
        /// Warn
        /// </summary>
        /// <param name="info"></param>
        public void Warn(string info)
        {
            WarnLogEventHandler handler = WarnLogEvent;
            if (handler != null) { handler(info); }
        }

        /// <summary>
        /// Error
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="info"></param>
        public void Error(Exception ex, string info)
        {
            ErrorLogEventHandler handler = ErrorLogEvent;
            if (handler != null) { handler(ex, info); }
        }
    }
}
