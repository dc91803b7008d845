/*
 * Checks the custom logging configuration section and hands it back as its raw XmlNode. When the
 * section has no child nodes, it calls Unity.CreateException with a message saying the logging
 * configuration is missing.
 */
using System;
using System.Xml;
using System.Configuration;

namespace VelveTia.Logging.Config
{
    /// <summary>
    /// 配置节点信息的处理对象
    /// </summary>
    public class ConfigSectionHandler : IConfigurationSectionHandler
    {
        /// <summary>
        /// 产生对象
        /// </summary>
        /// <param name="parent">父对象</param>
        /// <param name="configContext">配置信息</param>
        /// <param name="section">自定义节点信息</param>
        /// <returns></returns>
        public object Create(object parent, object configContext, XmlNode section)
        {
            if (!section.HasChildNodes)
            {
                Unity.CreateException("在使用VelveTia.Logging时尚未配置日志配置信息[VelveTia.Logging]", new ApplicationException("在使用VelveTia.Logging时尚未配置日志配置信息[VelveTia.Logging]"));
            }

            // The node is returned unparsed, so callers reading this section get the XmlNode
            // itself rather than a typed object.
            return section;
        }
    }
}
