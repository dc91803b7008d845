/*
 * Configuration section handler that returns the raw XML section node unparsed, logging a warning
 * first when the section has no child nodes.
 */
using System.Configuration;
using System.Xml;

using VelveTia.Task;

namespace VelveTia.Task.Config
{
    public class ConfigSectionHandler : IConfigurationSectionHandler   
    {
        public object Create(object parent, object configContext, XmlNode section)
        {
            if (!section.HasChildNodes)
            {
                TaskGlobal.Log.Warn("尚未配置任务配置信息[VelveTia.Task]");
            }
            return section;
        }
    }
}
