using System;

namespace VelveTia.Data
{
    /// <summary>
    /// 实体类型与表的映射
    /// </summary>
    public static class TableModelMapper
    {
        /// <summary>
        /// 实体类型对应的表名（类型名）
        /// </summary>
        public static string GetTableName(Type type)
        {
            return type.Name;
        }
    }
}
