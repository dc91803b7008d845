/*
 * Finds the VelveTia.Task configuration node, turns its Global, LoopTasks/LoopTask and
 * CronTasks/CronTask children into a GlobalConfig and task objects, and registers them with
 * TaskGlobal. GetCurrentConfig tries three sources in turn: the application config section, a
 * VelveTia.Task.config file in the base directory, and the app config path with its extension
 * changed. It throws if none yields the node. InitTaskList drives the rest, setting
 * TaskGlobal.Global before adding tasks and starting them all when IsAutoRun is true. Each Init
 * method catches and logs its own exceptions through TaskGlobal.Log and returns null on failure.
 */
using System;
using System.Xml;
using System.IO;
using System.Configuration;

using VelveTia.Task.Task;

namespace VelveTia.Task.Config
{
    public class ConfigManager
    {
        internal static XmlNode GetCurrentConfig()
        {
            string sectionName = "VelveTia.Task";
            // A section that is not declared gives null from GetSection, which moves on to the
            // file fallbacks. The cast expects the section handler to produce an XmlNode.
            XmlNode node = (XmlNode)ConfigurationManager.GetSection(sectionName);//加载配置文件

            string fileName = string.Empty;
            if (node == null)
            {
                fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VelveTia.Task.config");

                if (File.Exists(fileName))
                {
                    // The section name doubles as the XPath here, so the file's root element must
                    // be named VelveTia.Task.
                    node = XmlHelper.GetXmlNodeFromFile(fileName, sectionName);
                }
            }

            if (node == null)
            {
                // ChangeExtension replaces only the last extension. For example, app.exe.config
                // becomes app.exe.VelveTia.Task.
                fileName = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
                if (fileName != null)
                {
                    fileName = Path.ChangeExtension(fileName, ".VelveTia.Task");

                    if (File.Exists(fileName))
                    {
                        node = XmlHelper.GetXmlNodeFromFile(fileName, sectionName);
                    }
                }
            }

            // decide fail.
            if (node == null)
            {
                // The caller InitTaskList catches this and only logs it, so a missing
                // configuration leaves TaskGlobal.Global unset and no tasks added.
                throw new ApplicationException("没有找到VelveTia.Task相应的配置文件!");
            }

            return node;
        }

        /// <summary>
        /// 初始化配置节点，根据配置进行任务初始化
        /// </summary>
        public static void InitTaskList()
        {
            try
            {
                XmlNode node = GetCurrentConfig();

                // Without a Global child, InitGlobalConfig logs and returns null. The tasks below
                // are still added, but reading IsAutoRun then throws into the catch, which logs,
                // and nothing is started.
                GlobalConfig gConfig = InitGlobalConfig(node.SelectSingleNode("Global"));
                TaskGlobal.Global = gConfig;
                
                //加载LoopTask配置
                XmlNodeList loopTaskNodeList = node.SelectNodes("LoopTasks/LoopTask");
                foreach (XmlNode loopTaskNode in loopTaskNodeList)
                {
                    // InitLoopTask returns null when building fails, and that null is passed to
                    // AddTask as it is; the same holds for cron tasks.
                    TaskGlobal.AddTask(InitLoopTask(loopTaskNode));
                }
                
                //加载CronTask配置
                XmlNodeList cronTaskNodeList = node.SelectNodes("CronTasks/CronTask");
                foreach (XmlNode cronTaskNode in cronTaskNodeList)
                {
                    TaskGlobal.AddTask(InitCronTask(cronTaskNode));
                }

                // When IsAutoRun is false, the tasks are registered but not started by this
                // method.
                if (TaskGlobal.Global.IsAutoRun)
                {
                    TaskGlobal.StartAll();
                }
            }
            catch (Exception ex)
            {
                TaskGlobal.Log.Error(ex, "初始化VelveTia.Task发生异常 [VelveTia.Task.Config.ConfigManager.InitTaskList]");
            }
        }

        /// <summary>
        /// 初始化Task信息
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        internal static ITask InitLoopTask(System.Xml.XmlNode node)
        {
            try
            {
                string taskName;
                // Any casing of "true" enables the task; a missing attribute or any other text
                // gives false.
                bool isRun = (XmlHelper.GetNodeAttr(node, "IsRun").ToLower() == "true") ? true : false;
                Int64 dueTime, period;
                string className;
                string methodName;

                //获取配置信息
                long.TryParse(XmlHelper.GetNodeAttr(node, "DueTime"), out dueTime);
                long.TryParse(XmlHelper.GetNodeAttr(node, "Period"), out period);
                methodName = XmlHelper.GetNodeAttr(node, "MethodName");
                className = XmlHelper.GetNodeAttr(node, "ClassName");
                taskName = XmlHelper.GetNodeAttr(node, "TaskName");
                string patch = XmlHelper.GetNodeAttr(node, "Patch");

                DateTime tmpBeginTime, tmpEndTime;

                // A blank BeginTime falls back to DateTime.MinValue without a warning; only
                // non-empty text that fails to parse is logged. EndTime does the same with
                // MaxValue, so leaving out both gives the widest range DateTime allows.
                if (!DateTime.TryParse(XmlHelper.GetNodeAttr(node, "BeginTime"), out tmpBeginTime))
                {
                    if (!string.IsNullOrEmpty(XmlHelper.GetNodeAttr(node, "BeginTime")))
                    {
                        TaskGlobal.Log.Warn("初始化TaskInfo任务设定值发现逻辑异常 [BeginTime设定不是时间类型 - " + XmlHelper.GetNodeAttr(node, "BeginTime") + "] [" + taskName + "]");
                    }

                    tmpBeginTime = DateTime.MinValue;
                }
                if (!DateTime.TryParse(XmlHelper.GetNodeAttr(node, "EndTime"), out tmpEndTime))
                {
                    if (!string.IsNullOrEmpty(XmlHelper.GetNodeAttr(node, "EndTime")))
                    {
                        TaskGlobal.Log.Warn("初始化TaskInfo任务设定值发现逻辑异常 [EndTime设定不是时间类型 - " + XmlHelper.GetNodeAttr(node, "EndTime") + "] [" + taskName + "]");
                    }

                    tmpEndTime = DateTime.MaxValue;
                }

                // A Period of zero or less is only warned about; the task is still built and
                // returned.
                if (period <= 0)
                {
                    TaskGlobal.Log.Warn("初始化TaskInfo警告:该Task无法正常运行 [VelveTia.Task.Config.ConfigManager.InitTaskInfo] [" + taskName + "] [Period值无效=" + period + "]");
                }
                return new LoopTask(taskName, patch, isRun, period, dueTime, tmpBeginTime, tmpEndTime, className, methodName);
            }
            catch (Exception ex)
            {
                // Any exception, including one from the LoopTask constructor, is logged with the
                // task name and turned into a null result.
                TaskGlobal.Log.Error(ex, "初始化TaskInfo发生异常 [VelveTia.Task.Config.ConfigManager.InitLoopTask] [" + XmlHelper.GetNodeAttr(node, "TaskName") + "]");
            }

            return null;
        }

        internal static ITask InitCronTask(XmlNode node)
        {
            try
            {
                // Unlike loop tasks, no attribute is checked here. TimeExpress reaches CronTask
                // exactly as read, or empty if missing.
                bool isRun = (XmlHelper.GetNodeAttr(node, "IsRun").ToLower() == "true") ? true : false;
                string timeExpress = XmlHelper.GetNodeAttr(node, "TimeExpress");
                string className;
                string methodName = XmlHelper.GetNodeAttr(node, "MethodName");
                className = XmlHelper.GetNodeAttr(node, "ClassName");
                string taskName = XmlHelper.GetNodeAttr(node, "TaskName");
                string patch = XmlHelper.GetNodeAttr(node, "Patch");

                return new CronTask(taskName, patch, isRun, timeExpress, className, methodName);
            }
            catch (Exception ex)
            {
                TaskGlobal.Log.Error(ex, "初始化CronTask发生异常 [VelveTia.Task.Config.ConfigManager.InitCronTask] [" + XmlHelper.GetNodeAttr(node, "TaskName") + "]");
            }

            return null;
        }

        internal static GlobalConfig InitGlobalConfig(System.Xml.XmlNode node)
        {
            try
            {
                GlobalConfig gConfig = new GlobalConfig();
                // Both flags use the same case-insensitive "true" rule as the task attributes.
                gConfig.IsAutoRun = (XmlHelper.GetNodeAttr(node, "IsAutoRun").ToLower() == "true") ? true : false;
                gConfig.IsRun = (XmlHelper.GetNodeAttr(node, "IsRun").ToLower() == "true") ? true : false;
                return gConfig;
            }
            catch (Exception ex)
            {
                // The node may be null here, so its inner XML goes into the message only when
                // there is one.
                TaskGlobal.Log.Error(ex, "初始化GlobalConfig发生异常 [VelveTia.Task.Config.ConfigManager.InitGlobalConfig] [" + (node == null ? string.Empty : node.InnerXml) + "]");
            }

            return null;
        }
    }
}
