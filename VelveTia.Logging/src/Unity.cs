/*
 * Gathers helpers used across the library: building "Name: [value]" lines from an object by
 * reflection, optionally filtered by property name, raising exceptions when configured to, looking
 * up a host address, and unwrapping an exception one level. BuildObjectInfo sends the library's
 * own exception record types to their ToString and everything else to the reflection builder.
 */
namespace VelveTia.Logging
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Reflection;
    using System.Text;
    using VelveTia.Logging.Config;

    /// <summary>
    /// 工具类
    /// </summary>
    public static class Unity
    {
        /// <summary>
        /// 系统定义的异常实体类型名称列表
        /// </summary>
        private static List<string> SysExTypeList;

        /// <summary>
        /// BuildObjectInfo matches by exact full type name, so a subclass of these types that is
        /// not named here goes through the reflection path instead.
        /// </summary>
        static Unity()
        {
            SysExTypeList = new List<string>();
            SysExTypeList.Add("VelveTia.Logging.Entity.WebExEntity");
            SysExTypeList.Add("VelveTia.Logging.Entity.ComplexExEntity");
            SysExTypeList.Add("VelveTia.Logging.Entity.SimpleExEntity");
            SysExTypeList.Add("VelveTia.Logging.Entity.ExEntityBase");
        }

        /// <summary>
        /// 将对象信息组装成字符串信息
        /// </summary>
        /// <param name="obj">对象实例</param>
        /// <returns>以Name:Value形式组合成的string</returns>
        public static string BuildObjectInfo(object obj)
        {
            if (obj == null)
            {
                return "";
            }
            //如果传入的时系统定义的异常实体，则直接调用ToString
            if (SysExTypeList.Contains(obj.GetType().FullName))
            {
                return obj.ToString();
            }

            return BuildObjectInfoWithNoList(obj, "");
        }

        /// <summary>
        /// 将对象信息组装成字符串信息
        /// </summary>
        /// <param name="obj">对象实例</param>
        /// <param name="NoList">排除属性名称列表：格式 ；PropertyName1，PropertyName2，PropertyName3</param>
        /// <returns>以Name:Value形式组合成的string</returns>
        public static string BuildObjectInfoWithNoList(object obj, string NoList)
        {
            if (obj == null)
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();
            Type t = obj.GetType();
            // GetProperties returns public properties only, instance and static. A property
            // without a getter, or an indexer, keeps the name "NULLProperty" and is then skipped.
            PropertyInfo[] propArray = t.GetProperties();
            for (int i = 0; i < propArray.Length; i++)
            {
                PropertyInfo pi = propArray[i];
                string name = "NULLProperty";

                if (pi != null && pi.CanRead && pi.GetIndexParameters().Length == 0)
                    name = pi.Name;

                // NoList must not be null. It is matched case-insensitively as a substring with
                // commas on both sides: ",Id,Name," excludes Id and Name, while "Id,Name" excludes
                // neither because no name is enclosed in commas.
                if (!NoList.ToLower().Contains("," + name.ToLower() + ",") && name != "NULLProperty")
                {
                    string value = string.Empty;
                    if (pi != null && pi.CanRead)
                        value = pi.GetValue(obj, null) == null ? "NoThisPropertyInfo" : pi.GetValue(obj, null).ToString();
                    else
                        value = "CanNotReadThisPropertyInfo";

                    // A newline is left off only after the property at the last index, so the text
                    // ends without one only when that property is printed.
                    if (i == propArray.Length - 1)
                        sb.Append(name + ": [" + value + "]");
                    else
                        sb.Append(name + ": [" + value + "]" + Environment.NewLine);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 将对象信息组装成字符串信息
        /// </summary>
        /// <param name="obj">对象实例</param>
        /// <param name="ContainList">包含属性名称列表：格式 ；PropertyName1，PropertyName2，PropertyName3</param>
        /// <returns>以Name:Value形式组合成的string</returns>
        public static string BuildObjectInfoWithContainList(object obj, string ContainList)
        {
            if (obj == null)
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();
            Type t = obj.GetType();
            PropertyInfo[] propArray = t.GetProperties();
            for (int i = 0; i < propArray.Length; i++)
            {
                PropertyInfo pi = propArray[i];
                string name = "NULLProperty";

                if (pi != null && pi.CanRead && pi.GetIndexParameters().Length == 0)
                    name = pi.Name;

                // This uses the same matching as BuildObjectInfoWithNoList but inverted: only
                // names enclosed in commas are printed, so ",Id," prints just Id and an empty list
                // prints nothing.
                if (ContainList.ToLower().Contains("," + name.ToLower() + ",") && name != "NULLProperty")
                {
                    string value = string.Empty;
                    if (pi != null && pi.CanRead)
                        value = pi.GetValue(obj, null) == null ? "NoThisPropertyInfo" : pi.GetValue(obj, null).ToString();
                    else
                        value = "CanNotReadThisPropertyInfo";

                    if (i == propArray.Length - 1)
                        sb.Append(name + ": [" + value + "]");
                    else
                        sb.Append(name + ": [" + value + "]" + Environment.NewLine);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 组装和抛出异常
        /// </summary>
        /// <param name="errMsg">异常消息</param>
        public static void CreateException(string errMsg)
        {
            CreateException(errMsg, null);
        }

        /// <summary>
        /// 组装和抛出异常
        /// </summary>
        /// <param name="errMsg">异常消息</param>
        /// <param name="innerEx">InnerException属性，该实例表示需要将当前异常匵套</param>
        public static void CreateException(string errMsg, Exception innerEx)
        {
            // When ThrowException is off, the call returns normally, so code after CreateException
            // still runs and must not assume execution stopped.
            if (ConfigManager.CurrentConfig.GlobalConfig.ThrowException)
            {
                throw new ApplicationException(errMsg, innerEx);
            }
        }

        /// <summary>
        /// 得到主机IP
        /// </summary>
        /// <returns></returns>
        public static string GetHostIP()
        {
            IPAddress[] nIP = Dns.GetHostAddresses(Dns.GetHostName());
            // Returns whichever address the resolver lists first, which may be IPv4 or IPv6.
            return nIP[0].ToString();
        }

        /// <summary>
        /// 获取c#中异常的真正异常对象，实际的异常信息只可能存在异常对象的内部异常那里，所以这个工具方法就是获取真正的异常对象
        /// </summary>
        /// <param name="ex">需要解析的异常</param>
        /// <returns>没有内部异常的话，返回的是本身的异常对象；否则返回的是内部异常对象</returns>
        public static Exception GetTrueException(Exception ex)
        {
            // Only one level is unwrapped: for A wrapping B wrapping C, B is returned; with no
            // inner exception or a null argument, the argument itself comes back.
            if (ex == null || ex.InnerException == null)
            {
                return ex;
            }
            else
            {
                return ex.InnerException;
            }
        }
    }
}
