/*
 * Read-only shortcuts to details of the current request through HttpContext.Current, mostly IIS
 * server variables looked up by name. Each call reads live request data, so it must run on a
 * request thread; outside one, HttpContext.Current is null and every method throws. Server
 * variables that the server does not set come back as null, not as an empty string, except where a
 * method supplies its own fallback.
 */
using System;
using System.Linq;
using System.Web;

namespace VelveTia.FrameWork.Web
{
    /// <summary>
    /// 提供ServerVariables相关的帮助
    /// </summary>
    public static class ServerHelper
    {
        /// <summary>
        /// 获取客户端IP(IIS代理不可用)
        /// </summary>
        /// <returns></returns>
        public static string GetClientIP()
        {
            // UserHostAddress is the address of the immediate peer, so behind a proxy this is the
            // proxy's address.
            return HttpContext.Current.Request.UserHostAddress;
        }

        /// <summary>
        /// 获取客户端唯一SessionID
        /// </summary>
        /// <returns></returns>
        public static string GetSessionID()
        {
            // Session is null unless the handler serving the request has session state enabled, in
            // which case this throws.
            return HttpContext.Current.Session.SessionID;
        }

        /// <summary>
        /// 获取包含本地路径的路径
        /// </summary>
        /// <returns></returns>
        public static string GetRawUrl()
        {
            // RawUrl holds the path and query string as sent, without the scheme or host, unlike
            // GetUrl.
            if (HttpContext.Current.Request.RawUrl != null)
            {
                return HttpContext.Current.Request.RawUrl;
            }
            return string.Empty;
        }

        /// <summary>
        /// 获取当前路径
        /// </summary>
        /// <returns></returns>
        public static string GetUrl()
        {
            // Url.ToString() gives the full address, including scheme, host and query.
            if (HttpContext.Current.Request.Url != null)
            {
                return HttpContext.Current.Request.Url.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// 获取上一个路径
        /// </summary>
        /// <returns></returns>
        public static string GetUrlReferrer()
        {
            // Returns empty when the client sent no Referer header.
            if (HttpContext.Current.Request.UrlReferrer != null)
            {
                return HttpContext.Current.Request.UrlReferrer.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// 服务器IP
        /// </summary>
        /// <returns></returns>
        public static string GetLocalAddr()
        {
            return HttpContext.Current.Request.ServerVariables["LOCAL_ADDR"];
        }

        /// <summary>
        /// 获取客户端IP(基本上和GetClientIP相同)
        /// </summary>
        /// <returns></returns>
        public static string GetRemoteAddr()
        {
            // Reads the same peer address as UserHostAddress, from the REMOTE_ADDR variable.
            return HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];
        }

        /// <summary>
        /// 获取真实的客户端IP地址
        /// </summary>
        /// <returns></returns>
        public static string GetRealRemoteAddr()
        {
            string result = string.Empty;

            // X-Forwarded-For is consulted only when the request comes from a proxy on this
            // machine (Request.IsLocal) that sends a Via header, and only its last entry, the one
            // that proxy added, is used: a header of "A, B" gives "B". Otherwise, or with Via but
            // without X-Forwarded-For, the method falls back to REMOTE_ADDR.
            if (HttpContext.Current.Request.IsLocal && HttpContext.Current.Request.ServerVariables["HTTP_VIA"] != null)
            {
                result = HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"] != null ? HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"].Split(',').Last().Trim() : string.Empty;
            }

            if (string.IsNullOrEmpty(result))
            {
                result = HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"];
            }

            return result;
        }

        /// <summary>
        /// 获取主机名
        /// </summary>
        /// <returns></returns>
        public static string GetRemoteHost()
        {
            return HttpContext.Current.Request.ServerVariables["Remote_Host"];
        }

        /// <summary>
        /// 获取客户端IP(本机代理可用,返回的是代理添加的IP)
        /// </summary>
        /// <returns></returns>
        public static string GetVIAIP()
        {
            string result = string.Empty;

            if (HttpContext.Current.Request.ServerVariables["HTTP_VIA"] != null)
            {
                // When a Via header exists, the client address comes from GetRealRemoteAddr.
                // Otherwise UserHostAddress is used.
                result = GetRealRemoteAddr();
            }

            if (string.IsNullOrEmpty(result))
            {
                result = HttpContext.Current.Request.UserHostAddress;
            }

            return result;
        }

        /// <summary>
        /// 获取原始请求客户端到(当前)代理服务器和代理服务器上的代理服务器信息
        /// </summary>
        /// <returns></returns>
        public static string GetVIPIPs()
        {
            string result = string.Empty;

            if (HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"] != null)
            {
                // The whole X-Forwarded-For list is returned unsplit, such as "A, B" for a client
                // A relayed through proxy B. The method falls back to UserHostAddress when the
                // header is absent or empty.
                result = HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
            }

            if (string.IsNullOrEmpty(result))
            {
                result = HttpContext.Current.Request.UserHostAddress;
            }

            return result;
        }

        /// <summary>
        /// 获取脚本名
        /// </summary>
        /// <returns></returns>
        public static string GetScriptName()
        {
            return HttpContext.Current.Request.ServerVariables["SCRIPT_NAME"];
        }

        /// <summary>
        /// 获取服务器名
        /// </summary>
        /// <returns></returns>
        public static string GetServerName()
        {
            return HttpContext.Current.Request.ServerVariables["SERVER_NAME"];
        }

        /// <summary>
        /// 获取服务器端口
        /// </summary>
        /// <returns></returns>
        public static string GetServerPort()
        {
            // The port comes back as a string, such as "80"; convert it if a number is needed.
            return HttpContext.Current.Request.ServerVariables["SERVER_PORT"];
        }

        /// <summary>
        /// 获取请求方式
        /// </summary>
        /// <returns></returns>
        public static string GetRequestMethod()
        {
            // Returns the HTTP verb, such as GET or POST.
            return HttpContext.Current.Request.ServerVariables["Request_Method"];
        }

        /// <summary>
        /// 获取客户端本次连接中使用的协议
        /// </summary>
        /// <returns></returns>
        public static string GetServerProtocol()
        {
            return HttpContext.Current.Request.ServerVariables["Server_Protocol"];
        }

        /// <summary>
        /// 获取链接客户端
        /// </summary>
        /// <returns></returns>
        public static string GetHttpReferer()
        {
            // Reads the Referer header directly as text, so, unlike GetUrlReferrer, it returns
            // null rather than an empty string when the header is absent.
            return HttpContext.Current.Request.ServerVariables["Http_Referer"];
        }

        /// <summary>
        /// 获取客户端请求参数
        /// </summary>
        /// <returns></returns>
        public static string GetQueryString()
        {
            // Returns the raw query string without the leading question mark.
            return HttpContext.Current.Request.ServerVariables["Query_String"];
        }

        /// <summary>
        /// 获取客户端请求的路径
        /// </summary>
        /// <returns></returns>
        public static string GetPathInfo()
        {
            return HttpContext.Current.Request.ServerVariables["Path_Info"];
        }

        /// <summary>
        /// 获取是否https链接(1 or Empty)
        /// </summary>
        /// <returns></returns>
        public static string GetServerPortSecure()
        {
            return HttpContext.Current.Request.ServerVariables["Server_Port_Secure"];
        }

        /// <summary>
        /// 获取当前处理的IIS版本和服务器
        /// </summary>
        /// <returns></returns>
        public static string GetServerSoftware()
        {
            return HttpContext.Current.Request.ServerVariables["Server_Software"];
        }

        /// <summary>
        /// 获取该请求的实例数目
        /// </summary>
        /// <returns></returns>
        public static string GetInstanceID()
        {
            return HttpContext.Current.Request.ServerVariables["Instance_ID"];
        }

        /// <summary>
        /// 获取该请求的实例元路径
        /// </summary>
        /// <returns></returns>
        public static string GetInstanceMetaPath()
        {
            return HttpContext.Current.Request.ServerVariables["Instance_Meta_Path"];
        }

        /// <summary>
        /// 获取Base64编码的身份验证密码
        /// </summary>
        /// <returns></returns>
        public static string GetAuthPassword()
        {
            return HttpContext.Current.Request.ServerVariables["Auth_Password"];
        }
    }
}
