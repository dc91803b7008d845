/*
 * Wraps a log payload for sending to a message queue as an object rather than a string. It carries
 * the caller's text, the sending host's address and the logged object. The XmlInclude attributes
 * let XML serialization handle MessageObject when it holds one of the three listed exception
 * entity types.
 */
using System;
using System.Net;
using System.Xml.Serialization;

namespace VelveTia.Logging.Entity
{
    /// <summary>
    /// 中转实体类；为实现实体类的数据传输和持久化；统一会用MSMQProxEntity实体包含对业务对象的封装
    /// </summary>
    /// <remarks>
    /// 实体类的定义遵循string,bool,num,datetime，null初始化;Xml序列化的数据实体类必须定义为公开的public;
    /// 如果实现DataContract契约化(JSON序列化)，以下注解必须实现：[DataContract]与[DataMember]
    /// </remarks>
    [Serializable] //XML序列化
    [XmlInclude(typeof(WebExEntity))] //XML序列化
    [XmlInclude(typeof(SimpleExEntity))] //XML序列化
    [XmlInclude(typeof(ComplexExEntity))] //XML序列化
    public class MSMQProxEntity
    {
        /// <summary>
        /// 构造
        /// </summary>
        public MSMQProxEntity()
        {
        }

        #region **********略属性**********

        /// <summary>
        /// 客户输出
        /// </summary>
        public string CustomerInfo { get; set; }

        /// <summary>
        /// 主机IP
        /// </summary>
        public string HostIP { get; set; }

        /// <summary>
        /// 日志对象（必须序列化对象才能传输）
        /// </summary>
        public object MessageObject { get; set; }
        #endregion

        /// <summary>
        /// SetMessage
        /// </summary>
        public void SetMessage(object msgObj, string customerInfo)
        {
            this.MessageObject = msgObj;
            this.CustomerInfo = customerInfo;
            // Resolves the local host name and keeps only the first address in the order DNS
            // returns them, which may be IPv4 or IPv6. An empty result would make the indexing
            // below throw.
            System.Net.IPAddress[] address = Dns.GetHostAddresses(Dns.GetHostName());
            this.HostIP = address[0].ToString();
        }
    }
}
