/*
 * ASP.NET module that times each request from BeginRequest to EndRequest and writes a Warn entry
 * through a named logger when the elapsed time reaches a threshold. Init hooks both events and
 * reads the threshold from app settings. The start time is kept in an instance field that both
 * handlers share.
 */
using System;
using System.Configuration;
using System.Web;

namespace VelveTia.Logging.Tool
{
    /// <summary>
    /// 监视某个页面执行时间的模块
    /// </summary>
    public class PageTimeHttpModule : IHttpModule
    {
        /// <summary>
        /// 记录器名称，为VelveTia.Logging.PageTimeHttpModule
        /// </summary>
        private const string PageTimeLoggerName = "VelveTia.Logging.PageTimeHttpModule";

        /// <summary>
        /// 日志记录器
        /// </summary>
        private Logger log = LoggerFactory.GetLogger(PageTimeLoggerName);

        /// <summary>
        /// 页面执行讯息
        /// </summary>
        private string logContent = @"[Server={0}] [Url={1}] [ExcuteTime={2}] [ClientIP={3}] [UserAgent={4}]";

        private DateTime _StartTime;

        /// <summary>
        /// 执行时间不少于该值（毫秒），则写入Warn日志
        /// </summary>
        private static int MinExecuteTime;

        /// <summary>
        /// 不实现
        /// </summary>
        public void Dispose()
        {

        }

        /// <summary>
        /// 初始化模块
        /// </summary>
        /// <param name="context"></param>
        public void Init(HttpApplication context)
        {
            // Exceptions raised here are swallowed and do not reach the application.
            try
            {
                context.BeginRequest += new EventHandler(context_BeginRequest);
                context.EndRequest += new EventHandler(context_EndRequest);
                // A missing or non-numeric setting falls back to 150 ms. The field is static, so
                // the last Init to run sets it for all module instances.
                if (!int.TryParse(ConfigurationManager.AppSettings["VelveTia_Log_PageTimeHttpModule_MinExecuteTime"], out MinExecuteTime))
                {
                    MinExecuteTime = 150;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 请求开始时执行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void context_BeginRequest(Object sender, EventArgs e)
        {
            _StartTime = DateTime.Now;
        }

        /// <summary>
        /// 请求结束时执行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void context_EndRequest(Object sender, EventArgs e)
        {
            // Any exception while measuring or logging is swallowed, so logging never fails the
            // request.
            try
            {
                DateTime endTime = DateTime.Now;

                // Elapsed time comes from DateTime.Now at both ends, measured in wall-clock
                // milliseconds.
                TimeSpan timeSpan = endTime - _StartTime;

                HttpRequest httpRequest = HttpContext.Current.Request;

                // Example: with the default of 150, a request taking 200 ms is logged and one
                // taking 120 ms is not.
                if (timeSpan.TotalMilliseconds >= MinExecuteTime)
                {
                    //设置当前页面日志内容
                    string content = string.Format(this.logContent, Unity.GetHostIP() , httpRequest.Url.ToString(), timeSpan.TotalMilliseconds.ToString(), 
                        httpRequest.UserHostAddress, httpRequest.UserAgent);

                    //记录重要(Warn)日志
                    this.log.Warn(content);
                }
            }
            catch
            {
            }
        }
    }
}
