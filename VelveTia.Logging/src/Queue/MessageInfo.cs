/*
 * Carries one queued message: a text, an object body, a string body and an optional callback.
 * ToString renders all four for logging, printing NULL for a missing body or callback.
 */
using System.Collections.Generic;

namespace VelveTia.Logging.Queue
{
    /// <summary>
    /// 消息对象信息内容
    /// </summary>
    public class MessageInfo
    {
        public string Message { get; set; }
        public object Body { get; set; }
        public string StringBody { get; set; }
        public Delegate_QueueCallback Callback { get; set; }

        public MessageInfo(string message, object body, string stringBody, Delegate_QueueCallback callback)
        {
            this.Message = message;
            this.Body = body;
            this.StringBody = stringBody;
            this.Callback = callback;
        }

        public override string ToString()
        {
            // Message and StringBody are concatenated as they are, so a null value appears as
            // empty text rather than NULL.
            return "Message:" + Message + ",Body:" + (Body == null ? "NULL" : Body.ToString()) + ",StringBody:" + StringBody + ",Callback:" + (Callback == null ? "NULL" : (Callback.Method == null ? "MethodNull" : Callback.Method.ToString()));
        }
    }
}
