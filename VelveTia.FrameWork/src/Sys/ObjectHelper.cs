/*
 * Builds a text dump of an object's public properties through reflection, one "Name: [value]" line
 * per property. BuildObjectInfo lists them all, while the two filtered variants skip, or keep
 * only, the names found in a comma-wrapped list.
 */
using System;
using System.Linq;
using System.Text;
using System.Reflection;

namespace VelveTia.FrameWork.Sys
{
    /// <summary>
    /// 对象帮助类
    /// </summary>
    public class ObjectHelper
    {
        /// <summary>
        /// 构建对象描述信息
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string BuildObjectInfo(object obj)
        {
            return BuildObjectInfoWithNoList(obj,"");
        }

        /// <summary>
        /// 构建对象描述以外的属性列表信息(前后加逗号)
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="NoList"></param>
        /// <returns></returns>
        public static string BuildObjectInfoWithNoList(object obj, string NoList)
        {
            // A null object yields an empty string. NoList must not be null when the object has
            // properties, since its ToLower call runs for each one.
            if (obj == null) return String.Empty;
            StringBuilder builder = new StringBuilder();
            Type type = obj.GetType();
            PropertyInfo[] pList = type.GetProperties();
            //组装属性字符串
            foreach (PropertyInfo p in pList)
            {
                string pName = p.Name;
                // Names are matched case-insensitively with a comma on each side, so the list must
                // begin and end with a comma. For example, ",id,name," skips Id and Name, but
                // "id,name" skips nothing.
                if (!NoList.ToLower().Contains("," + pName.ToLower() + ","))
                {
                    string propertyValue = String.Empty;
                    if (p != null && p.CanRead == true)
                    {
                        // A null property value is written as NoThisPropertyInfo and a write-only
                        // property as CanNotReadThisPropertyInfo, so neither case throws.
                        propertyValue = ((p.GetValue(obj, null)) == null) ? "NoThisPropertyInfo" : (p.GetValue(obj, null)).ToString();
                    }
                    else
                    {
                        propertyValue = "CanNotReadThisPropertyInfo";
                    }
                    builder.Append(pName + ": [" + propertyValue + "]" + Environment.NewLine);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// 构建对象描述以内的属性列表信息(前后加逗号)
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="ContainList"></param>
        /// <returns></returns>
        public static string BuildObjectInfoWithContainList(object obj, string ContainList)
        {
            if (obj == null) return String.Empty;
            StringBuilder builder = new StringBuilder();
            Type type = obj.GetType();
            PropertyInfo[] pList = type.GetProperties();
            //组装属性字符串
            foreach (PropertyInfo p in pList)
            {
                string pName = p.Name;
                // This is the inverse of the exclusion filter: only names present in the
                // comma-wrapped list are written, so an empty list returns an empty string.
                if (ContainList.ToLower().Contains("," + pName.ToLower() + ","))
                {
                    string propertyValue = String.Empty;
                    if (p != null && p.CanRead == true)
                    {
                        propertyValue = ((p.GetValue(obj, null)) == null) ? "NoThisPropertyInfo" : (p.GetValue(obj, null)).ToString();
                    }
                    else
                    {
                        propertyValue = "CanNotReadThisPropertyInfo";
                    }
                    builder.Append(pName + ": [" + propertyValue + "]" + Environment.NewLine);
                }
            }
            return builder.ToString();
        }
    }
}
