/*
 * Reads XML configuration through three static helpers: a case-insensitive attribute lookup, a
 * case-insensitive search among a node's direct children, and loading a file to select one node by
 * XPath. The helpers share no state and can be called in any order.
 */
using System;
using System.Xml;
using System.IO;

namespace VelveTia.Logging
{
    /// <summary>
    /// xmlHelper 描 述: 读取config文件工具类
    /// </summary>
    public static class XmlHelper
    {
        /// <summary>
        /// 获取指定节点特定属性
        /// </summary>
        /// <param name="node">节点</param>
        /// <param name="attrName">属性名</param>
        /// <returns>返回node节点的attrName属性，如果不存在任何属性，则返回string.Empty(也就是"")</returns>
        public static string GetNodeAttr(XmlNode node, string attrName)
        {
            // Both names go through ToLower, so IsRun matches isrun. The first match wins, and a
            // missing attribute or a null value gives an empty string, never null.
            foreach (XmlAttribute attr in node.Attributes)
            {
                if (attr.Name.ToLower() == attrName.ToLower())
                {
                    return attr.Value ?? string.Empty;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// 获取指定名称的子节点
        /// </summary>
        /// <param name="node">节点</param>
        /// <param name="nodeName">名称</param>
        /// <returns>返回node节点的指定子节点</returns>
        public static XmlNode GetXmlNode(XmlNode node, string nodeName)
        {
            // Only direct children are scanned. Matching is by LocalName, so a namespace prefix is
            // ignored, and the first match is returned, or null if there is none.
            foreach (XmlNode item in node.ChildNodes)
            {
                if (item.LocalName.ToLower() == nodeName.ToLower())
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// 获取指定Xml文档的特定节点
        /// </summary>
        /// <param name="fileName">指定Xml文件路径</param>
        /// <param name="NodeLocalName">特定节点</param>
        /// <returns>返回指定Xml文档的特定节点</returns>
        public static XmlNode GetXmlNodeFromFile(string fileName, string NodeLocalName)
        {
            if (File.Exists(fileName))
            {
                XmlDocument dom = new XmlDocument();
                // A null resolver keeps Load from fetching external DTDs or entities that the file
                // refers to.
                dom.XmlResolver = null;
                // FileShare.ReadWrite lets the file be read while another process has it open for
                // writing. The finally block closes the stream even when Load throws on malformed
                // XML, and that exception still reaches the caller.
                FileStream fs = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                try
                {
                    dom.Load(fs);
                }
                finally
                {
                    fs.Close();
                    fs.Dispose();
                }
                // The name is evaluated as XPath from the document node, so a plain name matches
                // only a root element of that name. No match gives null, and so does a missing
                // file.
                XmlNode node = dom.SelectSingleNode(NodeLocalName);
                dom = null;
                return node;
            }
            else
            {
                return null;
            }
        }
    }
}
