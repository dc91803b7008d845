/*
 * Finds and loads the logging configuration, keeps it in a static field and reloads it when the
 * watched file changes. InitCurrentLogConfig stores the result of GetCurrentLogPool, which tries
 * four sources in turn and stops at the first one that yields a node. When AutoReload is on and
 * the configuration came from a file, a FileWatcher is started. Its Changed handler calls
 * LoggerGlobal.GlobalStop, reloads the configuration and then calls StartTargetQueues. The current
 * configuration and the single watcher are static state shared by the whole process.
 */
using System;
using System.Configuration;
using System.IO;
using System.Xml;
using VelveTia.Logging.Tool;


namespace VelveTia.Logging.Config
{
    internal static class ConfigManager
    {
        /// <summary>
        /// This stays null until InitCurrentLogConfig runs, and Unity.CreateException reads its
        /// GlobalConfig.
        /// </summary>
        private static XmlLogPoolConfig _CurrentConfig;
        public static XmlLogPoolConfig CurrentConfig
        {
            get
            {
                return _CurrentConfig;
            }
        }

        private static FileWatcher _Watcher;
        public static FileWatcher Watcher
        {
            get
            {
                return _Watcher;
            }
            set
            {
                _Watcher = value;
            }
        }

        public static void InitCurrentLogConfig()
        {
            _CurrentConfig = GetCurrentLogPool();
        }

        #region Logger Config Read

        /// <summary>
        /// 得到指定节点前缀的所有自定义节点配置信息
        /// </summary>
        /// <returns></returns>
        private static XmlLogPoolConfig GetCurrentLogPool()
        {
            // Starting from an empty configuration means a result exists even when no source is
            // found.
            XmlLogPoolConfig logPoolConfig = new XmlLogPoolConfig();
            //查找VelveTia.Logging节点标签指示的配置信息
            XmlNode loggerNode = (XmlNode)ConfigurationManager.GetSection(ConstHelper.RootNodeName);
            if (loggerNode != null)
            {
                logPoolConfig = new XmlLogPoolConfig(loggerNode);
            }

            // This stays empty when the configuration came from the application configuration
            // section, so no watcher is set up in that case.
            string configFile = string.Empty;
            //非标准debug模式配置的日志组件配置方式
            if (loggerNode == null)
            {
                // Look for a file called VelveTia.Logging.config in the application base dir 在应用程序的根目录下查找名为 VelveTia.Logging.config 的配置文件
                // Next to the exe file，在exe的同级别目录下
                configFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VelveTia.Logging.config");
                if (File.Exists(configFile))
                {
                    loggerNode = XmlHelper.GetXmlNodeFromFile(configFile, ConstHelper.RootNodeName);
                    logPoolConfig = new XmlLogPoolConfig(loggerNode, configFile);
                }
            }

            if (loggerNode == null)
            {
                // Look for a file called the VelveTia.Logging in the application base dir.  在应用程序的会执行目录下，以app.config替换exe扩展名
                // Named the same as the appdomain/application file with extension .VelveTia.Logging 
                // Next to the exe file，
                configFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
                if (configFile != null)
                {
                    // For an application config file named MyApp.exe.config, this gives
                    // MyApp.exe.VelveTia.Logging in the same folder.
                    configFile = Path.ChangeExtension(configFile, ".VelveTia.Logging");
                    if (File.Exists(configFile))
                    {
                        loggerNode = XmlHelper.GetXmlNodeFromFile(configFile, ConstHelper.RootNodeName);
                        logPoolConfig = new XmlLogPoolConfig(loggerNode, configFile);
                    }
                }
            }

            //查看环境变量中是否存在某个位置的配置文件关系
            if (loggerNode == null)
            {
                // As the last resort, a path is read from an environment variable, and an empty
                // value or a missing file is skipped.
                configFile = EnvironmentHelper.GetSafeEnvironmentVariable("VELVETIA_LOG_GLOBAL_CONFIG_FILE");
                if (!String.IsNullOrEmpty(configFile) && File.Exists(configFile))
                {
                    loggerNode = XmlHelper.GetXmlNodeFromFile(configFile, ConstHelper.RootNodeName);
                    logPoolConfig = new XmlLogPoolConfig(loggerNode, configFile);
                }
            }

            if (loggerNode == null)
            {
                // CreateException throws only when the current configuration has ThrowException
                // set; otherwise execution continues past this point with the default
                // configuration.
                Unity.CreateException("没有找到VelveTia.Logging相应的配置文件!", new ApplicationException("没有找到VelveTia.Logging相应的配置文件!"));
            }

            //重新加载时先停止原有的监视，否则每次修改会触发多次重新加载
            if (Watcher != null)
            {
                // The previous watcher is disposed before a new one is created, so only one
                // watcher raises Changed at a time.
                Watcher.Watcher.Dispose();
            }

            //配置监视文件
            if (logPoolConfig.GlobalConfig.AutoReload && !String.IsNullOrEmpty(configFile))
            {
                Watcher = new FileWatcher(configFile);
                Watcher.Watcher.Changed += OnConfigFileChanged;//注入文件修改事件的事件处理方法
                Watcher.Start();

                InnerLogger.Info("监控日志配置文件[" + configFile + "]成功！");
            }
            else
            {
                InnerLogger.Info("未初始化日志配置文件监控 [AutoReload=" + logPoolConfig.GlobalConfig.AutoReload + "][configFile=" + configFile + "]！");
            }

            //酌情创建调试窗口
            if (logPoolConfig.GlobalConfig.IsStartDebugConsole)
            {
                DebugConsole.CreateConsole();
            }

            InnerLogger.Info("VelveTia.Logging初始化配置完成");
            InnerLogger.Info("VelveTia.Logging开始正常运行......");
            return logPoolConfig;
        }

        /// <summary>
        /// 配置文件被修改时，发生的事件动作
        /// </summary>
        /// <param name="source"></param>
        /// <param name="sender"></param>
        private static void OnConfigFileChanged(Object source, FileSystemEventArgs sender)
        {
            // Change events for these two fixed paths are ignored and cause no reload.
            if (sender.FullPath == "C:\\windows\\system32\\shell32.dll" || sender.FullPath == "C:\\windows\\system32\\config\\software.log")
            {
                return;
            }

            string str = "配置文件[{0}] 激活OnChanged - {1}事件，被修改，执行默认行为，重新初始化日志组件！";
            str = string.Format(str, sender.FullPath, sender.Name.ToString());
            InnerLogger.Info(str);

            // The reload runs between GlobalStop and StartTargetQueues. It also replaces the
            // watcher, because GetCurrentLogPool disposes the old watcher and starts a new one.
            LoggerGlobal.GlobalStop();
            _CurrentConfig = GetCurrentLogPool();
            LoggerGlobal.StartTargetQueues();
        }

        #endregion
    }
}
