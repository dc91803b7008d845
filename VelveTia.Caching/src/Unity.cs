using System;

namespace VelveTia.Caching
{
    /// <summary>
    /// 工具类
    /// </summary>
    public static class Unity
    {
        /// <summary>
        /// Global节点的ThrowException设定
        /// </summary>
        internal static bool ThrowException;

        /// <summary>
        /// 组装和抛出异常
        /// </summary>
        /// <param name="errMsg">异常消息</param>
        /// <param name="innerEx">内部异常</param>
        public static void CreateException(string errMsg, Exception innerEx)
        {
            if (ThrowException)
            {
                throw new ApplicationException(errMsg, innerEx);
            }
        }
    }
}
