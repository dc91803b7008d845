/*
 * Reads typed query-string values from the current request and downloads remote content over HTTP.
 * The parameter getters fall back to a default when the value is missing or unparsable. The
 * GetPageHtml overloads return a page as text in a chosen encoding, GetNetFile returns raw bytes,
 * and GetPageTitle combines the first GetPageHtml overload with a regular expression. The
 * parameter getters need HttpContext.Current, so they work only while a request is being handled.
 */
using System;
using System.Linq;
using System.Web;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace VelveTia.FrameWork.Web
{
    /// <summary>
    /// 提供网页帮助类
    /// </summary>
    public static class PageHelper
    {
        /// <summary>
        /// 获取整数参数(默认为0)
        /// </summary>
        /// <param name="ParamName"></param>
        /// <param name="DefaultValue"></param>
        /// <returns></returns>
        public static int GetIntParam(string ParamName, int DefaultValue)
        {
            int result = DefaultValue;
            // A missing or empty parameter keeps DefaultValue.
            if (!String.IsNullOrEmpty(HttpContext.Current.Request.QueryString[ParamName]))
            {
                // TryParse sets result to 0 when it fails, so the default has to be restored. For
                // example, "12" gives 12, while "12a" or "99999999999" gives DefaultValue.
                if (!Int32.TryParse(HttpContext.Current.Request.QueryString[ParamName], out result))
                {
                    result = DefaultValue;
                }
            }
            return result;
        }

        /// <summary>
        /// 获取字符串参数(默认值为Empty)
        /// </summary>
        /// <param name="ParamName"></param>
        /// <returns></returns>
        public static string GetStringParam(string ParamName)
        {
            // Null and empty both come back as String.Empty, so callers cannot tell an absent
            // parameter from an empty one.
            if (!String.IsNullOrEmpty(HttpContext.Current.Request.QueryString[ParamName]))
            {
                return HttpContext.Current.Request.QueryString[ParamName];
            }
            else
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// 获取布尔参数(默认为false)
        /// </summary>
        /// <param name="ParamName"></param>
        /// <returns></returns>
        public static bool GetBoolParam(string ParamName)
        {
            bool result = false;

            if (!String.IsNullOrEmpty(HttpContext.Current.Request.QueryString[ParamName]))
            {
                // Boolean.TryParse accepts only "true" or "false" in any letter case, so "1" or
                // "yes" leaves result false; a failed parse also sets result to false.
                Boolean.TryParse(HttpContext.Current.Request.QueryString[ParamName], out result);
            }

            return result;
        }

        /// <summary>
        /// 获取对应页面的HTML内容
        /// </summary>
        /// <param name="Url">页面地址</param>
        /// <returns>页面HTML代码</returns>
        public static string GetPageHtml(string Url)
        {
            // Only a null or empty Url is rejected here. A malformed one throws from
            // HttpWebRequest.Create, and network or HTTP error statuses throw a WebException from
            // GetResponse. The body is decoded with Encoding.Default, the system ANSI code page,
            // whatever charset the server declares.
            if (String.IsNullOrEmpty(Url))
            {
                throw new ApplicationException("[GetPageHtml]方法[Url]参数不能为空");
            }

            //初始化对象
            WebRequest objRequest = HttpWebRequest.Create(Url);
            //获取响应对象
            WebResponse objResponse = objRequest.GetResponse();
            //实例化输入流对象
            StreamReader objStreamReader = new StreamReader(objResponse.GetResponseStream(), Encoding.Default);
            //存储读取的HTML流
            string strResult = objStreamReader.ReadToEnd();
            //关闭输入流
            objStreamReader.Close();
            //关闭响应对象
            objResponse.Close();
            //返回结果
            return strResult;
        }

        /// <summary>
        /// 获取对应页面的HTML内容
        /// </summary>
        /// <param name="Url">页面地址</param>
        /// <returns>页面HTML代码</returns>
        public static string GetPageHtml(string Url, string encode)
        {
            // Follows the same flow as the one-argument overload but decodes with the named
            // encoding. A positional call with two strings binds here rather than to the
            // three-parameter overload, because C# prefers a candidate that needs no default
            // values.
            if (String.IsNullOrEmpty(Url))
            {
                throw new ApplicationException("[GetPageHtml]方法[Url]参数不能为空");
            }

            //初始化对象
            WebRequest objRequest = HttpWebRequest.Create(Url);
            //获取响应对象
            WebResponse objResponse = objRequest.GetResponse();
            //实例化输入流对象
            StreamReader objStreamReader = new StreamReader(objResponse.GetResponseStream(), Encoding.GetEncoding(encode));
            //存储读取的HTML流
            string strResult = objStreamReader.ReadToEnd();
            //关闭输入流
            objStreamReader.Close();
            //关闭响应对象
            objResponse.Close();
            //返回结果
            return strResult;
        }

        /// <summary>
        /// 取得指定Url的HTML内容
        /// </summary>
        /// <param name="url">网址</param>
        /// <param name="encoding">编码方式</param>
        /// <param name="isNeedWebProx">是否需要抓取时伪装代理（防止封IP）</param>
        /// <returns>HTML内容</returns>
        public static string GetPageHtml(string url, string encoding = "utf-8", bool isNeedWebProx = false)
        {

            // This overload is reached when isNeedWebProx is passed or the parameter named
            // encoding is used, since shorter calls bind to the other overloads; its default
            // decoding is UTF-8.
            HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(url);
            if (isNeedWebProx)
            {
                DateTime dt = DateTime.Now;
                int second = dt.Second % 2;
                // With isNeedWebProx set, the UserAgent is picked by the parity of the current
                // second: second 14 uses the first string and second 15 the second.
                if (second == 0)
                {
                    req.UserAgent = "Mozilla/5.0 (compatible; MSIE 7.0; Windows NT 5.1; SV1;.NET CLR 2.0.50727)";
                }
                else
                {
                    req.UserAgent = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 5.2; .NET CLR 1.1.4322; .NET CLR 2.0.50727; InfoPath.1) Web-Sniffer/1.0.24";
                }
            }
            HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
            Stream stream = resp.GetResponseStream();
            //获取内容  
            Encoding enc = Encoding.GetEncoding(encoding);
            StreamReader sr = new StreamReader(stream, enc);
            string retString = sr.ReadToEnd();
            sr.Close();
            resp.Close();
            return retString;
        }

        /// <summary>
        /// 取得网络资源文件
        /// </summary>
        /// <param name="fileNetUrl"></param>
        /// <param name="fileContent"></param>
        /// <returns></returns>
        public static bool GetNetFile( string fileNetUrl, out byte[] fileContent)
        {
            // fileContent starts null, and any failure in the request, proxy setup or reading
            // returns false, leaving it null.
            fileContent = null;
            try
            {
                //创建请求对象
                HttpWebRequest getAnotherSitePageRequest = (HttpWebRequest)WebRequest.Create(fileNetUrl);
                // Redirects are followed. The request uses a new WebProxy that bypasses local
                // addresses and sends the process's default credentials, in place of the default
                // proxy.
                getAnotherSitePageRequest.AllowAutoRedirect = true;
                // 设置代理
                WebProxy wp = new WebProxy();
                wp.BypassProxyOnLocal = true;
                wp.UseDefaultCredentials = true;
                getAnotherSitePageRequest.Proxy = wp;
                //发送请求获取响应对象
                WebResponse getAnotherSitePageResponse = getAnotherSitePageRequest.GetResponse();
                //得到网络的文件流
                using (Stream responseStream = getAnotherSitePageResponse.GetResponseStream())
                {
                    //一个读取文件的流
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        byte[] bytesInStream = new byte[1024];
                        int count = 0;
                        // The body is copied in 1024-byte chunks until Read returns 0, since a
                        // network stream can return fewer bytes than asked for; for example, 2500
                        // bytes may arrive as 1024, 1024 and 452.
                        while ((count = responseStream.Read(bytesInStream, 0, bytesInStream.Length)) != 0)
                        {
                            memoryStream.Write(bytesInStream, 0, count);
                        }
                        fileContent = memoryStream.ToArray();
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 取得网络资源文件
        /// </summary>
        /// <param name="fileNetUrl"></param>
        /// <returns></returns>
        public static byte[] GetNetFile(string fileNetUrl)
        {
            // Performs the same download as the out-parameter overload, but reports failure by
            // returning null instead of false.
            byte[] fileContent = null;

            try
            {
                //创建请求对象
                HttpWebRequest getAnotherSitePageRequest = (HttpWebRequest)WebRequest.Create(fileNetUrl);
                getAnotherSitePageRequest.AllowAutoRedirect = true;
                // 设置代理
                WebProxy wp = new WebProxy();
                wp.BypassProxyOnLocal = true;
                wp.UseDefaultCredentials = true;
                getAnotherSitePageRequest.Proxy = wp;
                //发送请求获取响应对象
                WebResponse getAnotherSitePageResponse = getAnotherSitePageRequest.GetResponse();
                //得到网络的文件流
                using (Stream responseStream = getAnotherSitePageResponse.GetResponseStream())
                {
                    //一个读取文件的流
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        byte[] bytesInStream = new byte[1024];
                        int count = 0;
                        while ((count = responseStream.Read(bytesInStream, 0, bytesInStream.Length)) != 0)
                        {
                            memoryStream.Write(bytesInStream, 0, count);
                        }
                        fileContent = memoryStream.ToArray();
                    }
                }
            }
            catch
            {
                return null;
            }
            return fileContent;
        }

        /// <summary>
        /// 获取指定网页标题
        /// </summary>
        /// <param name="Url"></param>
        /// <returns></returns>
        public static string GetPageTitle(string Url)
        {
            try
            {
                // The one-argument GetPageHtml is used, so the page is decoded with
                // Encoding.Default.
                string html = GetPageHtml(Url);

                if (!string.IsNullOrEmpty(html))
                {
                    // The lazy pattern takes the first title element, ignoring case, and [\S\s]
                    // lets the title span lines. With no match Groups[1].Value is empty, so the
                    // result is an empty string, as it is for any download error.
                    Match match = Regex.Match(html, @"<title>([\S\s]*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Multiline);

                    return match.Groups[1].Value;
                }
            }
            catch
            {
                return "";
            }
            return "";
        }

    }
}
