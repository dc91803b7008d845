/*
 * Hands out the Logger registered under a name in ConfigManager.CurrentConfig.LoggerPool, after
 * checking that LoggerGlobal.GlobalInit has run. An unknown name gets a new Logger, which is added
 * to the pool so later calls receive the same instance.
 */
using System;
using VelveTia.Logging.Config;

namespace VelveTia.Logging
{
    /// <summary>
    /// Logger对象的工厂类，用来生成对应的Logger对象
    /// </summary>
    public static class LoggerFactory
    {
        /// <summary>
        /// Guards the check-then-add on the pool, so two threads asking for the same new name
        /// cannot both add it.
        /// </summary>
        private static object obj = new object();

        /// <summary>
        /// 得到一个Logger对象
        /// </summary>
        /// <param name="loggerName">日志名称</param>
        /// <returns></returns>
        public static Logger GetLogger(string loggerName)
        {
            if (!LoggerGlobal.IsGlobalInit)
            {
                Unity.CreateException("LoggerGlobal尚未执行GlobalInit，未加载任何配置，请检查是否已在程序中执行LoggerGlobal.GlobalInit()");
            }

            lock (obj)
            {
                // Lookup ignores case: "App.Log" and "app.log" share the key "app.log", while a
                // newly created Logger keeps the caller's casing.
                string mLoggerName = loggerName.ToLower();
                if (ConfigManager.CurrentConfig.LoggerPool.ContainsKey(mLoggerName))
                {
                    return ConfigManager.CurrentConfig.LoggerPool[mLoggerName];
                }
                else
                {
                    InnerLogger.Warn("GetLogger '" + loggerName + "', No have this logger");
                    Logger logger = new Logger(loggerName);
                    ConfigManager.CurrentConfig.LoggerPool.Add(mLoggerName, logger);
                    return logger;
                }
            }
        }
    }
}
