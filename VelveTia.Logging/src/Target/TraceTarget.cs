/*
 * Writes log text through System.Diagnostics.Trace, so the output goes to whatever Trace listeners
 * the process has set up. The XML constructor reads the target's attributes and passes them to the
 * string constructor, which sets the shared properties with TargetConst.Trace as the type. WriteTo
 * lets the base class's cache logic decide when text is emitted. StrongWriteCache pushes out
 * whatever is still cached. Both methods run under the same LockObj.
 */
using System;
using System.Xml;
using System.Diagnostics;

namespace VelveTia.Logging.Target
{
    /// <summary>
    /// TraceTarget日志输出对象；System.Diagnostics.Trace是对输入流和输出流、用户通知和日志很有用的一组方法和属性，会同时入库System.Timestamp Trace.TraceInfo Trace.TraceError等方法
    /// </summary>
    /// <remarks>
    /// 注意Trace静态类无FATAL级别，此处将FATAL级别等同于Trace.TraceError级别
    /// </remarks>
    public class TraceTarget : TargetBase, ITarget
    {
        /// <summary>
        /// TraceTarget
        /// </summary>
        public TraceTarget(XmlNode node)
            : this(XmlHelper.GetNodeAttr(node, "name"),
            XmlHelper.GetNodeAttr(node, "islog"),
            XmlHelper.GetNodeAttr(node, "isasyn"),
            XmlHelper.GetNodeAttr(node, "layout"),
            XmlHelper.GetNodeAttr(node, "encode"),
            XmlHelper.GetNodeAttr(node, "LimitLogSize"),
            XmlHelper.GetNodeAttr(node, "LimitLogCount"),
            XmlHelper.GetNodeAttr(node, "LimitLogTimeTick"),
            XmlHelper.GetNodeAttr(node, "AutoFlush"))
        { }

        /// <summary>
        /// TraceTarget
        /// </summary>
        public TraceTarget(string name, string isLog,string isAsyn,string layout,string encode, string limitLogSize, string limitLogCount, string limitLogTimeTick, string autoFlush)
        {
            InitBaseProperty(name, isLog, isAsyn, TargetConst.Trace, layout, encode, limitLogSize, limitLogCount, limitLogTimeTick);
            // Trace.AutoFlush is process-wide static state, so the last TraceTarget constructed
            // decides it for every Trace listener. It is true unless the attribute equals "false"
            // in any casing.
            Trace.AutoFlush = (autoFlush.ToLower() == "false" ? false : true);
        }

        /// <summary>
        /// TraceTarget日志输出对象；System.Diagnostics.Trace类实现日志；注意Trace无FATAL级别
        /// </summary>
        public void WriteTo(string logValue, string layout)
        {
            if (IsLog)
            {
                lock (LockObj)
                {
                    string returnMsg;
                    // CheckLogCache decides whether this call should emit anything and supplies
                    // the message to write. When it returns false, nothing is written yet.
                    if (CheckLogCache(logValue, layout, out returnMsg))
                    {
                        // If the cache buffer holds text, the whole buffer is written in place of
                        // returnMsg, and RemoveCache then empties it after the flush.
                        if (CacheString.Length > 0)
                        {
                            returnMsg = CacheString.ToString();
                        }
                        Trace.WriteLine(returnMsg);
                        Trace.Flush();
                        RemoveCache();
                    }
                    // The count is updated on every call while IsLog is true, whether or not
                    // anything was written to Trace on this call.
                    Monitor.SetCount(this);
                }
            }
        }

        /// <summary>
        /// StrongWriteCache
        /// </summary>
        public void StrongWriteCache()
        {
            // Takes the same lock as WriteTo, so a forced flush cannot interleave with a write in
            // progress. An empty cache writes nothing.
            lock (LockObj)
            {
                if (CacheString.Length > 0)
                {
                    Trace.WriteLine(CacheString.ToString());
                    Trace.Flush();
                    RemoveCache();
                }
            }
        }
    }
}
