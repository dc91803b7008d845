/*
 * Translates between .NET types, SqlDbType values and SQL Server column type text, and brackets
 * field names for generated SQL.
 */
using System;
using System.Data;
using System.Linq;

namespace VelveTia.Data
{
    /// <summary>
    /// CLR类型、SqlDbType与SQL Server字段类型文本的映射
    /// </summary>
    internal static class DBTypeMapper
    {
        /// <summary>
        /// CLR类型转换为字段类型，无法映射时返回空字符串
        /// </summary>
        internal static string ParseClrTypeToFieldType(Type type)
        {
            // Nullable types are unwrapped first, so int? maps to INT like int; an unlisted type
            // such as byte[] yields an empty string.
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string)) return "VARCHAR";
            if (type == typeof(int)) return "INT";
            if (type == typeof(long)) return "BIGINT";
            if (type == typeof(short)) return "SMALLINT";
            if (type == typeof(byte)) return "TINYINT";
            if (type == typeof(bool)) return "BIT";
            if (type == typeof(DateTime)) return "DATETIME";
            if (type == typeof(decimal)) return "DECIMAL";
            if (type == typeof(double)) return "FLOAT";
            if (type == typeof(float)) return "REAL";
            if (type == typeof(char)) return "CHAR(1)";
            if (type == typeof(Guid)) return "UNIQUEIDENTIFIER";
            return "";
        }

        /// <summary>
        /// 按值的长度和字符得到VARCHAR或NVARCHAR类型（含非ASCII字符时为NVARCHAR）
        /// </summary>
        internal static string MagicVarcharType(string fieldValue)
        {
            // Any character above 127 selects NVARCHAR, and the length is at least 1: "abc" gives
            // VARCHAR(3), "é" gives NVARCHAR(1) and an empty string gives VARCHAR(1).
            string type = fieldValue.Any(c => c > 127) ? "NVARCHAR" : "VARCHAR";
            return type + "(" + Math.Max(fieldValue.Length, 1) + ")";
        }

        /// <summary>
        /// SqlDbType转换为字段类型，带长度的类型附上长度（长度为0时为MAX）
        /// </summary>
        internal static string ParseSqlDbTypeToFieldType(SqlDbType sqlType, int fieldLength)
        {
            string type = sqlType.ToString().ToUpper();
            switch (sqlType)
            {
                case SqlDbType.Char:
                case SqlDbType.NChar:
                case SqlDbType.VarChar:
                case SqlDbType.NVarChar:
                case SqlDbType.Binary:
                case SqlDbType.VarBinary:
                    // The enum name is upper-cased, so NVarChar with 50 gives NVARCHAR(50) and
                    // with 0 gives NVARCHAR(MAX); other types such as Int ignore the length and
                    // give INT.
                    return type + "(" + (fieldLength > 0 ? fieldLength.ToString() : "MAX") + ")";
                default:
                    return type;
            }
        }

        /// <summary>
        /// 字段名加上[]，避免与SQL关键字冲突（t0.Name转换为t0.[Name]）；表达式（如SUM(Amount)）保持原样
        /// </summary>
        internal static string ConvertSysKeyword(string field)
        {
            int dot = field.LastIndexOf('.');
            string column = field.Substring(dot + 1);
            // Only the part after the last dot is bracketed: "Name" gives "[Name]" and "t0.Name"
            // gives "t0.[Name]", while "t0.[Name]", "t0.*" and any text containing "(" come back
            // unchanged.
            if (column.StartsWith("[") || column == "*" || field.Contains("("))
            {
                return field;
            }
            return field.Substring(0, dot + 1) + "[" + column + "]";
        }
    }
}
