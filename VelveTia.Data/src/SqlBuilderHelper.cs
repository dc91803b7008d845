/*
 * Turns typed values, lambda expressions and explicit SQL types into QueryMatchInfo conditions for
 * the SQL builder. Each value-based CreateQueryMatch overload resolves a field-type string through
 * DBTypeMapper and renders values as SQL literal text with TransformFieldValue. Most overloads
 * also pass the rendered literal to MagicVarcharType when that type is VARCHAR; the SqlDbType
 * overload does not. More than one value is accepted only for In and NotIn matches.
 * GetMergeTypeString supplies the keyword that joins a condition to the conditions before it.
 */
namespace VelveTia.Data
{
    using System;
    using System.Data;
    using System.Linq;
    using System.Linq.Expressions;
    using VelveTia.Data.Linq;

    internal class SqlBuilderHelper
    {
        /// <summary>
        /// Renders a value as SQL literal text, choosing the form by the declared type t. Null
        /// yields '' (an empty string literal, not NULL). Strings, DateTime and char are wrapped in
        /// single quotes with embedded quotes doubled, so O'Brien becomes 'O''Brien'; a DateTime
        /// uses its default ToString() text.
        /// </summary>
        internal static string TransformFieldValue(Type t, object fieldValue)
        {
            if (fieldValue == null)
            {
                return "''";
            }
            if (t.Equals(typeof(string)))
            {
                return ("'" + fieldValue.ToString().Replace("'", "''") + "'");
            }
            if (t.Equals(typeof(DateTime)))
            {
                return ("'" + fieldValue.ToString().Replace("'", "''") + "'");
            }
            if (t.Equals(typeof(char)))
            {
                return ("'" + fieldValue.ToString().Replace("'", "''") + "'");
            }
            // A bool becomes 1 or 0 by comparing its lowercased text with "true".
            if (t.Equals(typeof(bool)))
            {
                return (fieldValue.ToString().ToLower() == "true" ? "1" : "0");
            }
            // Falls back to the runtime value when t is some other type such as object, so a
            // string or char still gets quoted rather than emitted bare.
            if ((fieldValue is string) || (fieldValue is char))
            {
                return ("'" + fieldValue.ToString().Replace("'", "''") + "'");
            }
            // Anything else, such as a number, is emitted unquoted as its ToString() text.
            return fieldValue.ToString();
        }

        /// <summary>
        /// Same rendering rules, but the branch is picked from the runtime type of the value rather
        /// than from T, so T = object holding a string is still quoted; null gives ''.
        /// </summary>
        internal static string TransformFieldValue<T>(T fieldValue)
        {
            if (fieldValue == null)
            {
                return "''";
            }
            if (fieldValue.GetType().Equals(typeof(string)))
            {
                return ("'" + fieldValue.ToString().Replace("'", "''") + "'");
            }
            if (fieldValue.GetType().Equals(typeof(DateTime)))
            {
                return ("'" + fieldValue.ToString().Replace("'", "''") + "'");
            }
            if (fieldValue.GetType().Equals(typeof(char)))
            {
                return ("'" + fieldValue.ToString().Replace("'", "''") + "'");
            }
            if (fieldValue.GetType().Equals(typeof(bool)))
            {
                return (fieldValue.ToString().ToLower() == "true" ? "1" : "0");
            }
            return fieldValue.ToString();
        }

        /// <summary>
        /// Builds a condition comparing two columns, so no value rendering or type lookup is
        /// needed.
        /// </summary>
        internal static QueryMatchInfo CreateQueryMatch(MergeType mergeType, string fieldLeft, string fieldRight, MatchType macthType)
        {
            return new QueryMatchInfo(fieldLeft, fieldRight, macthType, mergeType);
        }

        /// <summary>
        /// Derives the field type from T alone; a type DBTypeMapper cannot map yields an empty
        /// string and an exception that points callers to the SqlDbType overload.
        /// </summary>
        internal static QueryMatchInfo CreateQueryMatch<T>(MergeType mergeType, string field, MatchType matchType, params T[] fieldValues)
        {
            QueryMatchInfo queryMatch;
            string fieldType = DBTypeMapper.ParseClrTypeToFieldType(typeof(T));
            if (string.IsNullOrEmpty(fieldType))
            {
                throw new ApplicationException("SqlBuilder发生异常，在进行CreateQueryMatch操作时传入的CLR类型无法完成自动匹配，请使用带SqlDbType参数的方法，否则将导致最终生成的sql语句无效");
            }
            // Enumerable.Count throws on a null array. Zero values fall into the multi-value
            // branch, where only In or NotIn passes and the condition gets an empty value list.
            int fieldValuesCount = fieldValues.Count<T>();
            if (fieldValuesCount == 1)
            {
                string fieldValue = TransformFieldValue<T>(fieldValues[0]);
                // For VARCHAR, MagicVarcharType receives the rendered literal, quotes included, to
                // pick the final type string.
                if (fieldType == "VARCHAR")
                {
                    fieldType = DBTypeMapper.MagicVarcharType(fieldValue);
                }
                queryMatch = new QueryMatchInfo(field, fieldType, matchType, mergeType, new string[] { fieldValue });
            }
            else
            {
                if ((matchType != MatchType.In) && (matchType != MatchType.NotIn))
                {
                    throw new ApplicationException("SqlBuilder发生异常，在执行CreateQueryMatch操作时当FieldValue输入多个时，只支持MatchType.In和MatchType.NotIn类型");
                }
                // Every value is rendered; for VARCHAR the longest literal is kept so one type
                // string is chosen from the widest value, e.g. 'ab' and 'abcd' pass 'abcd'.
                string[] fieldValuesIn = new string[fieldValuesCount];
                string longString = "";
                for (int i = 0; i < fieldValues.Count<T>(); i++)
                {
                    fieldValuesIn[i] = TransformFieldValue<T>(fieldValues[i]);
                    if ((fieldType == "VARCHAR") && (fieldValuesIn[i].Length > longString.Length))
                    {
                        longString = fieldValuesIn[i];
                    }
                }
                if (fieldType == "VARCHAR")
                {
                    fieldType = DBTypeMapper.MagicVarcharType(longString);
                }
                queryMatch = new QueryMatchInfo(field, fieldType, matchType, mergeType, fieldValuesIn);
            }
            return queryMatch;
        }

        /// <summary>
        /// The caller supplies SqlDbType and length, so the type string comes from
        /// ParseSqlDbTypeToFieldType with no unmapped-type check and no adjustment from the values.
        /// </summary>
        internal static QueryMatchInfo CreateQueryMatch<T>(MergeType mergeType, string field, SqlDbType sqlType, int fieldLength, MatchType matchType, params T[] fieldValues)
        {
            QueryMatchInfo queryMatch;
            int fieldValuesCount = fieldValues.Count<T>();
            string fieldType = DBTypeMapper.ParseSqlDbTypeToFieldType(sqlType, fieldLength);
            if (fieldValuesCount == 1)
            {
                string fieldValue = TransformFieldValue<T>(fieldValues[0]);
                queryMatch = new QueryMatchInfo(field, fieldType, matchType, mergeType, new string[] { fieldValue });
            }
            else
            {
                // Same In/NotIn rule as the overload above; an empty values array also reaches
                // this branch.
                if ((matchType != MatchType.In) && (matchType != MatchType.NotIn))
                {
                    throw new ApplicationException("SqlBuilder发生异常，在执行CreateQueryMatch操作时当FieldValue输入多个时，只支持MatchType.In和MatchType.NotIn类型");
                }
                string[] fieldValuesIn = new string[fieldValuesCount];
                for (int i = 0; i < fieldValuesCount; i++)
                {
                    fieldValuesIn[i] = TransformFieldValue<T>(fieldValues[i]);
                }
                queryMatch = new QueryMatchInfo(field, fieldType, matchType, mergeType, fieldValuesIn);
            }
            return queryMatch;
        }

        /// <summary>
        /// Reads the left field, property type, operator and either a right-hand field or a
        /// constant value from the parsed lambda.
        /// </summary>
        internal static QueryMatchInfo CreateQueryMatch<T>(MergeType mergeType, Expression<Func<T, bool>> express)
        {
            QueryMatchInfo queryMatch;
            BinaryExpressionParser<T> parser = new BinaryExpressionParser<T>(express);
            Type propertyType = parser.Type;
            string fieldType = DBTypeMapper.ParseClrTypeToFieldType(propertyType);
            MatchType match = MatchTypeParser.ParseExpressionType(parser.MatchType);
            string fieldLeft = parser.FieldLeft;
            // This check runs for every parsed expression, including column-to-column comparisons
            // that never use the field type.
            if (string.IsNullOrEmpty(fieldType))
            {
                throw new SqlBuilderException("SqlBuilder发生异常，在进行CreateQueryMatch操作时传入的CLR类型无法完成自动匹配，请使用带SqlDbType参数的方法，否则将导致最终生成的sql语句无效", "QueryMatchInfo CreateQueryMatch<T>(MergeType mergeType, Expression<Func<T, bool>> express)");
            }
            // A right-hand field means a column-to-column comparison built without rendering any
            // value.
            if (!string.IsNullOrEmpty(parser.FieldRight))
            {
                string fieldRight = parser.FieldRight;
                queryMatch = new QueryMatchInfo(fieldLeft, fieldRight, match, mergeType);
            }
            else
            {
                // The constant is rendered by the property's type, not by T.
                string fieldValue = TransformFieldValue(propertyType, parser.Value);
                if (fieldType == "VARCHAR")
                {
                    fieldType = DBTypeMapper.MagicVarcharType(fieldValue);
                }
                queryMatch = new QueryMatchInfo(fieldLeft, fieldType, match, mergeType, new string[] { fieldValue });
            }
            return queryMatch;
        }

        /// <summary>
        /// Takes the compared value from the selected property of item itself, so a null item is
        /// rejected before parsing.
        /// </summary>
        internal static QueryMatchInfo CreateQueryMatch<T>(MergeType mergeType, T item, Expression<Func<T, object>> express, MatchType matchType)
        {
            if (item == null)
            {
                throw new SqlBuilderException("SqlBuilder发生异常，在进行CreateQueryMatch操作之前未传入实例对象，请使用其他方法，否则将导致最终生成的sql语句无效", "QueryMatchInfo CreateQueryMatch<T>(MergeType mergeType, T item, Expression<Func<T, object>> express, MatchType matchType)");
            }
            PropertyExpressionParser<T> parser = new PropertyExpressionParser<T>(item, express);
            Type fieldType = parser.Type;
            string fieldStr = DBTypeMapper.ParseClrTypeToFieldType(fieldType);
            if (string.IsNullOrEmpty(fieldStr))
            {
                throw new SqlBuilderException("SqlBuilder发生异常，在进行CreateQueryMatch操作时传入的CLR类型无法完成自动匹配，请使用带SqlDbType参数的方法，否则将导致最终生成的sql语句无效", "QueryMatchInfo CreateQueryMatch<T>(MergeType mergeType, T item, Expression<Func<T, object>> express, MatchType matchType)");
            }
            string fieldValue = TransformFieldValue(fieldType, parser.Value);
            if (fieldStr == "VARCHAR")
            {
                fieldStr = DBTypeMapper.MagicVarcharType(fieldValue);
            }
            // parser.Name supplies the column name; the condition always carries exactly one
            // value.
            return new QueryMatchInfo(parser.Name, fieldStr, matchType, mergeType, new string[] { fieldValue });
        }

        /// <summary>
        /// Selects the property by expression but takes values from the caller; each value is
        /// rendered by the property's type, so a string passed for a string property is quoted even
        /// though the array is object[].
        /// </summary>
        internal static QueryMatchInfo CreateQueryMatch<T>(MergeType mergeType, Expression<Func<T, object>> express, MatchType matchType, params object[] fieldValues)
        {
            QueryMatchInfo queryMatch;
            PropertyExpressionParser<T> parser = new PropertyExpressionParser<T>(express);
            Type fieldType = parser.Type;
            string fieldStr = DBTypeMapper.ParseClrTypeToFieldType(fieldType);
            if (string.IsNullOrEmpty(fieldStr))
            {
                throw new SqlBuilderException("SqlBuilder发生异常，在进行CreateQueryMatch操作时传入的CLR类型无法完成自动匹配，请使用带SqlDbType参数的方法，否则将导致最终生成的sql语句无效", "QueryMatchInfo CreateQueryMatch<T>(MergeType mergeType, Expression<Func<T, object>> express, MatchType matchType, params object[] fieldValues)");
            }
            int fieldValuesCount = fieldValues.Count<object>();
            // A single value is rendered once and, for VARCHAR, decides the type string on its
            // own.
            if (fieldValuesCount == 1)
            {
                string fieldValue = TransformFieldValue(fieldType, fieldValues[0]);
                if (fieldStr == "VARCHAR")
                {
                    fieldStr = DBTypeMapper.MagicVarcharType(fieldValue);
                }
                queryMatch = new QueryMatchInfo(parser.Name, fieldStr, matchType, mergeType, new string[] { fieldValue });
            }
            else
            {
                // As in the generic overloads, more than one value (or none) requires In or NotIn.
                if ((matchType != MatchType.In) && (matchType != MatchType.NotIn))
                {
                    throw new ApplicationException("SqlBuilder发生异常，在执行CreateQueryMatch操作时当FieldValue输入多个时，只支持MatchType.In和MatchType.NotIn类型");
                }
                // The longest rendered literal decides the VARCHAR type, as in the generic
                // overload.
                string[] fieldValuesIn = new string[fieldValues.Count<object>()];
                string longString = "";
                for (int i = 0; i < fieldValuesIn.Count<string>(); i++)
                {
                    fieldValuesIn[i] = TransformFieldValue(fieldType, fieldValues[i]);
                    if ((fieldStr == "VARCHAR") && (fieldValuesIn[i].Length > longString.Length))
                    {
                        longString = fieldValuesIn[i];
                    }
                }
                if (fieldStr == "VARCHAR")
                {
                    fieldStr = DBTypeMapper.MagicVarcharType(longString);
                }
                queryMatch = new QueryMatchInfo(parser.Name, fieldStr, matchType, mergeType, fieldValuesIn);
            }
            return queryMatch;
        }

        /// <summary>
        /// Maps the merge type to the keyword placed before the condition; any other value yields
        /// an empty string.
        /// </summary>
        internal static string GetMergeTypeString(MergeType mergeType)
        {
            switch (mergeType)
            {
                case MergeType.Where:
                    return "WHERE";

                case MergeType.And:
                    return "AND";

                case MergeType.Or:
                    return "OR";

                case MergeType.Having:
                    return "HAVING";
            }
            return "";
        }
    }
}
