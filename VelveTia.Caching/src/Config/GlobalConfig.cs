/*
 * Reads the caching component's global switches from an XML node and copies ThrowException into
 * Unity, where CreateException reads it.
 */
using System.Xml;

namespace VelveTia.Caching.Config
{
    /// <summary>
    /// 缓存组件的全局配置
    /// </summary>
    public class GlobalConfig
    {
        /// <summary>
        /// 是否抛出异常，默认为false
        /// </summary>
        public bool ThrowException { get; set; }

        /// <summary>
        /// 是否输出内部日志，默认为true
        /// </summary>
        public bool IsLog { get; set; }

        /// <summary>
        /// 内部日志的目录
        /// </summary>
        public string InnerLogPath { get; set; }

        public GlobalConfig(XmlNode node)
        {
            if (node != null)
            {
                // Only the text "true", in any letter case, turns ThrowException on, and only
                // "false" turns IsLog off; a missing attribute reads as an empty string, which
                // leaves ThrowException false and IsLog true.
                this.ThrowException = (XmlHelper.GetNodeAttr(node, "ThrowException").ToLower() == "true") ? true : false;
                this.IsLog = (XmlHelper.GetNodeAttr(node, "IsLog").ToLower() == "false") ? false : true;
                this.InnerLogPath = XmlHelper.GetNodeAttr(node, "InnerLogPath");
                Unity.ThrowException = this.ThrowException;
            }
        }

        public GlobalConfig()
        {
        }
    }
}
