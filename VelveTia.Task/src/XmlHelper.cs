/*
 * Reads XML configuration for the task library with the same three helpers as the logging library:
 * case-insensitive attribute and direct-child lookups, and loading a file to select one node by
 * XPath.
 */
using System;

using System.Xml;
using System.IO;

namespace VelveTia.Task
{
    public static class XmlHelper
    {
        public static string GetNodeAttr(XmlNode node, string attrName)
        {
            // A missing attribute gives an empty string, never null, so ConfigManager can call
            // ToLower on the result directly.
            foreach (XmlAttribute xmlAttribute in node.Attributes)
            {
                if (xmlAttribute.Name.ToLower() == attrName.ToLower())
                {
                    return xmlAttribute.Value ?? string.Empty;
                }
            }
            return string.Empty;
        }

        public static XmlNode GetXmlNode(XmlNode node, string nodeName)
        {
            foreach (XmlNode xNode in node.ChildNodes)
            {
                if (xNode.LocalName.ToLower() == nodeName.ToLower())
                {
                    return xNode;
                }
            }
            return null;
        }

        public static XmlNode GetXmlNodeFromFile(string fileName, string NodeLocalName)
        {
            if (File.Exists(fileName))
            {
                XmlDocument xmlDoc = new XmlDocument();
                // A null resolver stops Load from fetching external resources. FileShare.ReadWrite
                // allows reading a file that another process is writing.
                xmlDoc.XmlResolver = null;
                FileStream stream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                try
                {
                    xmlDoc.Load(stream);
                }
                finally
                {
                    stream.Close();
                    stream.Dispose();
                }
                // The name is evaluated as XPath from the document, so it matches only a root
                // element of that name; no match gives null.
                XmlNode xNode = xmlDoc.SelectSingleNode(NodeLocalName);
                return xNode;
            }
            return null;
        }
    }
}
