/*
 * Extends the base exception record with the current call stack, the application domain name and
 * id, and the user name, and appends them after the base text in ToString.
 */
namespace VelveTia.Logging.Entity
{
    using System;
    using System.Text;

    /// <summary>
    /// 复杂异常实体
    /// </summary>
    [Serializable]
    public class ComplexExEntity : ExEntityBase
    {
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="ex">当前异常</param>
        public ComplexExEntity(Exception ex)
        {
            // This calls the hiding SetException below, not the base one; the parameterless base
            // constructor runs first and sets nothing.
            SetException(ex);
        }

        /// <summary>
        /// 构造
        /// </summary>
        public ComplexExEntity()
            : base()
        {
        }

        /// <summary>
        /// 设置异常信息
        /// </summary>
        /// <param name="ex"></param>
        public new void SetException(Exception ex)
        {
            // SetException is declared with new, so a caller holding an ExEntityBase reference
            // runs only the base version and these four fields stay null. Environment.StackTrace
            // is read here, so CallStack shows the path into this call, not the throw site.
            base.SetException(ex);

            //环境信息
            CallStack = "#CallStack:" + Environment.StackTrace;
            AppDomainName = "#AppDomainName:" + AppDomain.CurrentDomain.FriendlyName;
            // Thread_Id holds the current application domain's Id with the "#Thread_Id:" prefix,
            // and ThreadUser holds Environment.UserName.
            Thread_Id = "#Thread_Id:" + AppDomain.CurrentDomain.Id.ToString();
            ThreadUser = "#ThreadUser:" + Environment.UserName;
        }

        /// <summary>
        /// 重载ToString
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine(string.Format("EnvironmentCallStack:[{0}]", CallStack));
            sb.AppendLine(string.Format("EnvironmentAppDomainName:[{0}]", AppDomainName));
            sb.AppendLine(string.Format("EnvironmentThread_Id:[{0}]", Thread_Id));
            sb.AppendLine(string.Format("EnvironmentThreadUser:[{0}]", ThreadUser));

            // The base lines come first, then the four environment lines.
            return base.ToString() + sb.ToString();
        }

        /// <summary>
        /// 环境调用信息
        /// </summary>
        public string CallStack { get; set; }

        /// <summary>
        /// 环境应用程序域名称
        /// </summary>
        public string AppDomainName { get; set; }

        /// <summary>
        /// 环境线程应用域ID
        /// </summary>
        public string Thread_Id { get; set; }

        /// <summary>
        /// 环境线程用户名
        /// </summary>
        public string ThreadUser { get; set; }
    }
}
