/*
 * Extends the base exception record with the URL, client address and user agent of the current web
 * request, and adds them to the text that ToString produces.
 */
namespace VelveTia.Logging.Entity
{
    using System;
    using System.Text;
    using System.Web;

    /// <summary>
    /// Web异常实体
    /// </summary>
    [Serializable]
    public class WebExEntity : ExEntityBase
    {
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="ex">当前异常</param>
        public WebExEntity(Exception ex)
        {
            // Calls this class's own SetException, so the request fields are filled in at
            // construction.
            SetException(ex);
        }

        /// <summary>
        /// 构造
        /// </summary>
        public WebExEntity()
            : base()
        {
        }

        /// <summary>
        /// 设置异常信息
        /// </summary>
        /// <param name="ex"></param>
        public new void SetException(Exception ex)
        {
            // This method hides the base one with new, so a call made through an ExEntityBase
            // reference runs only the base part and leaves the request fields unset.
            base.SetException(ex);

            //当前请求信息
            HttpContext context = HttpContext.Current;
            // Outside a web request, HttpContext.Current is null and the three fields stay null.
            if (context != null)
            {
                RequestUrl = "#RequestUrl:" + context.Request.Url;
                UserHostAddress = "#UserHostAddress:" + context.Request.UserHostAddress;
                UserAgent = "#UserAgent:" + context.Request.UserAgent;
            }
        }

        /// <summary>
        /// 重载ToString
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // Each value already carries its own prefix, so a line reads
            // WebRequestUrl:[#RequestUrl:...].
            sb.AppendLine(string.Format("WebRequestUrl:[{0}]", RequestUrl));
            sb.AppendLine(string.Format("WebUserHostAddress:[{0}]", UserHostAddress));
            sb.AppendLine(string.Format("WebUserAgent:[{0}]", UserAgent));

            return base.ToString() + sb.ToString();
        }

        /// <summary>
        /// 请求地址
        /// </summary>
        public string RequestUrl { get; set; }

        /// <summary>
        /// 客户端地址
        /// </summary>
        public string UserHostAddress { get; set; }

        /// <summary>
        /// 客户端浏览器
        /// </summary>
        public string UserAgent { get; set; }
    }
}
