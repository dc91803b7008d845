/*
 * Downloads a page's HTML and extracts values from it with regular expressions written in a small
 * template form. In a pattern, {content} becomes a lazy capture of any characters, newlines
 * included, and {blank} becomes a capture of optional whitespace. Matching ignores case. GetValue
 * returns one group of the first match, GetValues all groups of the first match, and
 * GetMultiValues all groups of every match.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Text;
using System.Net;
using System.IO;
using System.Text.RegularExpressions;

namespace VelveTia.FrameWork.Web
{
    /// <summary>
    /// Web端爬虫工具类
    /// </summary>
    public class WebSpiderHelper
    {
        /// <summary>
        /// 如果存在重定向状态码,则处理方式为对重定向后的链接进行跳转并获取页面信息(默认获取所有页面信息)
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="encoding">编码格式(默认为utf-8)</param>
        /// <param name="isNeedWebProx">是否需要用户代理模拟</param>
        /// <returns>页面HTML</returns>
        public static string GetPageHtml(string url, string encoding = "utf-8",bool isNeedWebProx = false)
        {
            HttpWebRequest oRequest = (HttpWebRequest)WebRequest.Create(url);

            //配置用户代理模拟
            if (isNeedWebProx)
            {
                // The parity of the current second picks one of two fixed user-agent strings, e.g.
                // 14:05:32 uses the first and 14:05:33 the second.
                DateTime dtNow = DateTime.Now;
                int s = dtNow.Second % 2;
                if (s == 0)
                {
                    oRequest.UserAgent = "Mozilla/5.0 (compatible; MSIE 7.0; Windows NT 5.1; SV1;.NET CLR 2.0.50727)";
                }
                else
                {
                    oRequest.UserAgent = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 5.2; .NET CLR 1.1.4322; .NET CLR 2.0.50727; InfoPath.1) Web-Sniffer/1.0.24";
                }
            }


            // GetResponse follows redirects by default and throws WebException for error status
            // codes, so only successful pages reach the reader.
            HttpWebResponse Res = (HttpWebResponse)oRequest.GetResponse();

            Stream oStream = Res.GetResponseStream();
            // The caller's encoding name is applied as given and the response's declared charset
            // is not consulted; an unknown name makes GetEncoding throw ArgumentException.
            Encoding detectEncoding = Encoding.GetEncoding(encoding);
            StreamReader sr = new StreamReader(oStream, detectEncoding);
            string webPageHtml = sr.ReadToEnd();
            sr.Close();
            Res.Close();
            return webPageHtml;
        }

        /// <summary>
        /// 获取值
        /// </summary>
        /// <param name="html"></param>
        /// <param name="pattern"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static string GetValue(string html,string pattern,int index)
        {
            string returnValue = "";
            // Both placeholders become capturing groups, numbered from left to right. For example,
            // in "<td>{blank}{content}</td>" group 1 is the whitespace and group 2 the content.
            pattern = pattern.Replace("{content}","([\\S\\s]*?)").Replace("{blank}","([\\s]*)");
            Match oRegMatch = Regex.Match(html, pattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);

            // Index 0 is the whole match. An index past the last group returns an empty string, as
            // does a failed match, since its groups have empty values.
            if (oRegMatch.Groups.Count >= (index + 1))
            {
                returnValue = oRegMatch.Groups[index].Value;
            }
            return returnValue;
        }

        /// <summary>
        /// 获取值集合
        /// </summary>
        /// <param name="html"></param>
        /// <param name="pattern"></param>
        /// <returns></returns>
        public static List<string> GetValues(string html, string pattern)
        {
            List<string> returnList = new List<string>();
            pattern = pattern.Replace("{content}", "([\\S\\s]*?)").Replace("{blank}", "([\\s]*)");
            Match oRegMatch = Regex.Match(html, pattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);

            // Group 0, the whole match, is skipped, so the list holds only the captures in pattern
            // order; a pattern without capture groups yields an empty list.
            if (oRegMatch.Groups.Count > 1)
            {
                for (int i = 1; i < oRegMatch.Groups.Count; i++)
                {
                    returnList.Add(oRegMatch.Groups[i].Value);
                }
            }
            return returnList;
        }

        /// <summary>
        /// 获取多值集合
        /// </summary>
        /// <returns></returns>
        public static List<List<string>> GetMultiValues(string html, string pattern)
        {
            List<List<string>> returnList = new List<List<string>>();
            pattern = pattern.Replace("{content}", "([\\S\\s]*?)").Replace("{blank}", "([\\s]*)");
            // Matches scans the whole page. Each non-overlapping match adds one inner list holding
            // groups 1 and up, and no match gives an empty outer list.
            MatchCollection oRegMatchs = Regex.Matches(html, pattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);

            if (oRegMatchs.Count > 0)
            {
                foreach (Match oRegMatch in oRegMatchs)
                {
                    List<string> oList = new List<string>();
                    if (oRegMatch.Groups.Count > 1)
                    {
                        for (int i = 1; i < oRegMatch.Groups.Count; i++)
                        {
                            oList.Add(oRegMatch.Groups[i].Value);
                        }
                    }
                    returnList.Add(oList);
                }
            }
            return returnList;
        }
    }
}
