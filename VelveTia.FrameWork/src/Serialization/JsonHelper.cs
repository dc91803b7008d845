/*
 * Wraps JavaScriptSerializer to turn an object into a JSON string and a JSON string back into a T.
 * A fresh serializer is created per call, so no settings or state are shared between calls.
 */
using System.Web.Script.Serialization;

namespace VelveTia.FrameWork.Serialization
{
    /// <summary>
    /// 提供Json的序列化和反序列化操作
    /// </summary>
    public class JsonHelper
    {

        /// <summary>
        /// 创建Json
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string GetJson<T>(T obj)
        {
            JavaScriptSerializer json = new JavaScriptSerializer();
            return json.Serialize(obj);
        }
        
        /// <summary>
        /// 从Json反序列化为对象列表
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="szJson"></param>
        /// <returns></returns>
        public static T ParseFromJson<T>(string szJson)
        {
            JavaScriptSerializer json = new JavaScriptSerializer();
            // Malformed JSON text makes Deserialize throw rather than return a default.
            return json.Deserialize<T>(szJson);
        }

    }
}
