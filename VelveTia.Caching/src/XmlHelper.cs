/*
 * Looks up an XML attribute by name regardless of letter case and returns the first match's value,
 * or an empty string when the attribute is absent.
 */
using System.Xml;

namespace VelveTia.Caching
{
    /// <summary>
    /// Xml助手
    /// </summary>
    public static class XmlHelper
    {
        /// <summary>
        /// 得到节点的属性值（属性名不区分大小写），没有时返回空字符串
        /// </summary>
        public static string GetNodeAttr(XmlNode node, string attrName)
        {
            foreach (XmlAttribute attr in node.Attributes)
            {
                if (attr.Name.ToLower() == attrName.ToLower())
                {
                    return attr.Value ?? string.Empty;
                }
            }
            return string.Empty;
        }
    }
}
