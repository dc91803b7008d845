/*
 * Captures an exception as a set of strings, plus machine and runtime facts at the moment of
 * capture, and prints them as labelled lines. SetException does all the filling. The Exception
 * constructor calls it, while the parameterless constructor leaves every property null until
 * SetException is called or the properties are set by hand. All public properties are strings; the
 * original exception object is kept only in _CurrentEx.
 */
namespace VelveTia.Logging.Entity
{
    using System;
    using System.Diagnostics;
    using System.Text;

    /// <summary>
    /// 异常实体
    /// </summary>
    [Serializable]
    public class ExEntityBase
    {
        private Exception _CurrentEx;

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="ex">当前异常</param>
        public ExEntityBase(Exception ex)
            : this()
        {
            SetException(ex);
        }

        /// <summary>
        /// 构造
        /// </summary>
        public ExEntityBase()
        {
        }

        /// <summary>
        /// 设置异常信息
        /// </summary>
        /// <param name="ex"></param>
        public void SetException(Exception ex)
        {
            // The exception as passed in is kept here, while every string below describes the
            // unwrapped one, which may be its inner exception.
            _CurrentEx = ex;

            //调用工具类，得到实际异常，如果没有内部异常，那么实际异常就还是本身，如果有内部异常，那么实际的就是内部异常。。。
            Exception trueException = Unity.GetTrueException(ex);

            // A null exception gives empty strings for all exception fields, but the environment
            // fields further down are still filled.
            InnerException = trueException == null ? "" : trueException.ToString();
            ExceptionMessage = trueException == null ? "" : trueException.Message;
            ExceptionType = trueException == null ? "" : trueException.GetType().FullName;
            ExceptionSource = trueException == null ? "" : trueException.Source;
            ExceptionStackTrace = trueException == null ? "" : trueException.StackTrace;
            ExceptionTargetSite = trueException == null ? "" : trueException.TargetSite == null ? "" : trueException.TargetSite.ToString();
            ExceptionFileLineNumber = "";
            // Passing true makes the frames carry file and line data when debug symbols are
            // available; frame 0 is the method where the exception was thrown.
            StackTrace st = trueException == null ? null : new StackTrace(trueException, true);

            // An exception that was created but never thrown has no frames, so
            // ExceptionFileLineNumber stays empty.
            if (st != null && st.FrameCount > 0)
            {
                ExceptionFileLineNumber = st.GetFrame(0).GetFileName() + " 行号：" + st.GetFrame(0).GetFileLineNumber();
            }

            // CatchTime uses the local clock and the current culture's default format, and GUID is
            // new on every call, so calling SetException twice changes it.
            CatchTime = DateTime.Now.ToString();
            GUID = System.Guid.NewGuid().ToString();
            DotNetVersion = Environment.Version.ToString();
            OSVersion = Environment.OSVersion.ToString();
            MachineName = Environment.MachineName;
            // Integer division truncates: a working set of 157,286,400 bytes gives 150 and is
            // stored as "150MB".
            WorkingSet = (Environment.WorkingSet / (1024 * 1024)).ToString() + "MB";
        }

        /// <summary>
        /// 重载ToString
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Each field becomes one "Name:[value]" line in a fixed order; a null property prints
            // as empty brackets.
            StringBuilder sb = new StringBuilder();

            sb.AppendLine(string.Format("GUID:[{0}]", GUID));
            sb.AppendLine(string.Format("CatchTime:[{0}]", CatchTime));
            sb.AppendLine(string.Format("InnerException:[{0}]", InnerException));
            sb.AppendLine(string.Format("ExceptionMessage:[{0}]", ExceptionMessage));
            sb.AppendLine(string.Format("ExceptionType:[{0}]", ExceptionType));
            sb.AppendLine(string.Format("ExceptionSource:[{0}]", ExceptionSource));
            sb.AppendLine(string.Format("ExceptionStackTrace:[{0}]", ExceptionStackTrace));
            sb.AppendLine(string.Format("ExceptionFileLineNumber:[{0}]", ExceptionFileLineNumber));
            sb.AppendLine(string.Format("ExceptionTargetSite:[{0}]", ExceptionTargetSite));
            sb.AppendLine(string.Format("DotNetVersion:[{0}]", DotNetVersion));
            sb.AppendLine(string.Format("OSVersion:[{0}]", OSVersion));
            sb.AppendLine(string.Format("MachineName:[{0}]", MachineName));
            sb.AppendLine(string.Format("WorkingSet:[{0}]", WorkingSet));

            return sb.ToString();
        }

        /// <summary>
        /// 时间
        /// </summary>
        public string CatchTime { get; set; }

        /// <summary>
        /// 记录GUID
        /// </summary>
        public string GUID { get; set; }

        /// <summary>
        /// 内部异常
        /// </summary>
        public string InnerException { get; set; }

        /// <summary>
        /// 异常消息
        /// </summary>
        public string ExceptionMessage { get; set; }

        /// <summary>
        /// 异常类型
        /// </summary>
        public string ExceptionType { get; set; }

        /// <summary>
        /// 异常来源
        /// </summary>
        public string ExceptionSource { get; set; }

        /// <summary>
        /// 异常栈
        /// </summary>
        public string ExceptionStackTrace { get; set; }

        /// <summary>
        /// 目标站
        /// </summary>
        public string ExceptionTargetSite { get; set; }

        /// <summary>
        /// 异常文件所在行号
        /// </summary>
        public string ExceptionFileLineNumber { get; set; }

        /// <summary>
        /// .Net版本
        /// </summary>
        public string DotNetVersion { get; set; }

        /// <summary>
        /// 操作系统版本
        /// </summary>
        public string OSVersion { get; set; }

        /// <summary>
        /// 记录机器名
        /// </summary>
        public string MachineName { get; set; }

        /// <summary>
        /// 记录内存信息
        /// </summary>
        public string WorkingSet { get; set; }
    }
}
