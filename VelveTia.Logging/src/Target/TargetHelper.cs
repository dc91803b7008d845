/*
 * Turns configuration XML nodes into target objects and merges targets into lists by name.
 * ConvertXmlToTarget picks a constructor from the node's type attribute. It logs and returns null
 * for an unknown type or any exception during construction. Both AddTarget overloads remove an
 * existing target with the same name before appending, so each name appears at most once and the
 * most recently added target wins.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace VelveTia.Logging.Target
{
    /// <summary>
    /// 辅助处理类
    /// </summary>
    internal class TargetHelper
    {
        /// <summary>
        /// 从自定义的XML节点中读取目标的所有信息，并封装成相应的目标对象
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <returns></returns>
        internal static ITarget ConvertXmlToTarget(XmlNode xmlNode)
        {
            ITarget target = null;
            try
            {
                // Lowercased, so "File", "FILE" and "file" all match; any exception from here on,
                // including this attribute read, ends in the catch below.
                string type = XmlHelper.GetNodeAttr(xmlNode, "type").ToLower();

                switch (type)
                {
                    case "file":
                        target = new FileTarget(xmlNode);
                        break;
                    // "mail" and "email" both build an EMailTarget.
                    case "mail":
                    case "email":
                        target = new EMailTarget(xmlNode);
                        break;
                    case "eventlog":
                        target = new EventTarget(xmlNode);
                        break;
                    case "trace":
                        target = new TraceTarget(xmlNode);
                        break;
                    case "msmq":
                        target = new MSMQTarget(xmlNode);
                        break;
                    case "udp":
                        target = new UdpTarget(xmlNode);
                        break;
                    case "http":
                        target = new HttpTarget(xmlNode);
                        break;
                    // An unknown type is logged as an error and yields null rather than throwing.
                    default:
                        InnerLogger.Error("初始化日志目标警告：无效日志类型 [Name=" + XmlHelper.GetNodeAttr(xmlNode, "name") + "] [Type=" + XmlHelper.GetNodeAttr(xmlNode, "type") + "]");
                        target = null;
                        break;
                }
            }
            catch (Exception ex)
            {
                // Construction failures, such as a non-numeric FileMaxSize in FileTarget, are
                // logged here and also yield null.
                InnerLogger.Error("初始化日志目标发生异常 [Name=" + XmlHelper.GetNodeAttr(xmlNode, "name") + "] [Type=" + XmlHelper.GetNodeAttr(xmlNode, "type") + "] 异常信息：[" + ex.ToString() + "]");
                target = null;
            }

            return target;
        }

        internal static void AddTarget(List<ITarget> targetList, ITarget target)
        {
            //存在则移除，覆盖之
            foreach (ITarget t in targetList)
            {
                // Names are compared case-sensitively; a replaced target moves to the end of the
                // list.
                if (t.Name == target.Name)
                {
                    targetList.Remove(t);
                    // Breaking right after Remove stops the foreach before it would continue over
                    // a modified list.
                    break;
                }
            }

            targetList.Add(target);
        }

        internal static void AddTarget(List<Target.ITarget> OldTargetList, List<Target.ITarget> AddTargetList)
        {
            // Added targets are merged in order, so if AddTargetList itself repeats a name, the
            // later entry replaces the earlier one.
            foreach (Target.ITarget target in AddTargetList)
            {
                foreach (ITarget t in OldTargetList)
                {
                    if (t.Name == target.Name)
                    {
                        OldTargetList.Remove(t);
                        break;
                    }
                }

                OldTargetList.Add(target);
            }
        }
    }
}
