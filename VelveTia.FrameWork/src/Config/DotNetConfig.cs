/*
 * Reads name/value settings from a named section of the application's configuration file and
 * returns one entry, falling back to an empty string. GetValueFromSection chains the two steps:
 * LoadUserConfigSection fetches the section, then GetValue picks the key from it.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;

namespace VelveTia.FrameWork.Config
{
    /// <summary>
    /// .net配置信息管理
    /// </summary>
    public static class DotNetConfig
    {

        #region 加载大型应用系统配置
        /// <summary>
        /// 加载应用系统配置
        /// </summary>
        /// <param name="sectionName">结点名称</param>
        /// <returns></returns>
        public static NameValueCollection LoadUserConfigSection(string sectionName)
        {
            // The as cast gives null rather than an exception when the section is missing or its
            // handler produces something other than a NameValueCollection.
            return System.Configuration.ConfigurationManager.GetSection(sectionName) as NameValueCollection;
        }

        /// <summary>
        /// 获取配置节点信息
        /// </summary>
        /// <param name="configSetting"></param>
        /// <param name="configName"></param>
        /// <returns></returns>
        public static string GetValue(NameValueCollection configSetting, string configName)
        {
            // A missing section, a missing key and a key set to an empty value all end in
            // String.Empty, so callers cannot tell these cases apart.
            if (configSetting != null && !String.IsNullOrEmpty(configSetting[configName]))
            {
                return configSetting[configName];
            }
            return String.Empty;
        }

        /// <summary>
        /// 从指定节点获取配置信息
        /// </summary>
        /// <param name="sectionName"></param>
        /// <param name="configName"></param>
        /// <returns></returns>
        public static string GetValueFromSection(string sectionName, string configName)
        {
            return DotNetConfig.GetValue(DotNetConfig.LoadUserConfigSection(sectionName), configName);
        }
        #endregion
    }
}
