/*
 * Adds nothing to the base exception record; its full type name is listed in Unity, so
 * BuildObjectInfo prints it via ToString.
 */
namespace VelveTia.Logging.Entity
{
    using System;

    /// <summary>
    /// 简单异常实体
    /// </summary>
    [Serializable]
    public class SimpleExEntity : ExEntityBase
    {
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="ex">当前异常</param>
        public SimpleExEntity(Exception ex)
            : this()
        {
            SetException(ex);
        }

        /// <summary>
        /// 构造
        /// </summary>
        public SimpleExEntity()
        {
        }
    }
}
