/*
 * An ASP.NET module that subscribes to the application's Error event and logs each unhandled
 * request exception as a warning. It uses the logger named by CatchErrorLoggerName and formats
 * Server.GetLastError through LogConvert.ParseWebEx. The logger is fetched through LoggerFactory
 * when the module instance is constructed, which requires LoggerGlobal.GlobalInit to have run
 * before the module is created.
 */
using System;
using System.Web;

namespace VelveTia.Logging.Tool
{
    /// <summary>
    /// 捕获Web请求异常的HttpModule组件
    /// </summary>
    public class CatchErrorHttpModule : IHttpModule
    {
        /// <summary>
        /// 捕获异常组件的日志名称
        /// </summary>
        private const string CatchErrorLoggerName = "VelveTia.Logging.CatchErrorHttpModule";
        /// <summary>
        /// 记录上发生异常的应用程序的Logger对象，需要输出上下文信息
        /// </summary>
        private Logger log = LoggerFactory.GetLogger(CatchErrorLoggerName);

        /// <summary>
        /// 释放组件
        /// </summary>
        public void Dispose()
        {
            
        }

        /// <summary>
        /// 初始化该组件
        /// </summary>
        /// <param name="context">当前Http通信内容</param>
        public void Init(HttpApplication context)
        {
            // The handler is attached regardless of the outcome of the logger check below.
            context.Error += LogException;

            if (log == null)
            {
                InnerLogger.Warn("CatchErrorHttpModule 未配置[" + CatchErrorLoggerName + "] Logger对象");
            }
            else
            {
                InnerLogger.Info("CatchErrorHttpModule 成功配置[" + CatchErrorLoggerName + "] Logger对象");
            }
        }

        /// <summary>
        /// 当发生异常时，记录下该异常信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LogException(Object sender, EventArgs e)
        {
            if (log != null)
            {
                try
                {
                    // The sender is the HttpApplication raising Error, and its context holds the
                    // last server error.
                    HttpContext context = ((HttpApplication)sender).Context;
                    log.Warn(LogConvert.ParseWebEx(context.Server.GetLastError()), "VelveTia.Logging.CatchErrorHttpModule 捕获异常");
                }
                catch (Exception ex)
                {
                    // Failures while logging are reported through InnerLogger, so the error
                    // handler does not itself throw.
                    InnerLogger.Warn("CatchErrorHttpModule.LogException 发生异常 [EX.Message=" + ex.Message + "] [EX.StackTrace=" + ex.StackTrace + "]");
                }
            }
        }
    }
}
