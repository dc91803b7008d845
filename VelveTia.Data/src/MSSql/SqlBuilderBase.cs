/*
 * Renders the state collected by MySql.SqlBuilderBase (operation, tables, joins, conditions, set
 * and insert lists, paging) as a T-SQL SqlCommand in which every value is a parameter named @p0,
 * @p1 and so on. GetSqlCommand builds the text in one pass for SELECT, UPDATE, DELETE or INSERT.
 * Each value becomes a parameter through AddParameter at the moment its placeholder is written, so
 * parameter numbers follow their order in the text. AppendMatches renders condition lists, while
 * AddParameter and ParseValue turn the SQL literal text held by the base class back into typed
 * parameter values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Text;

namespace VelveTia.Data.MSSql
{
    /// <summary>
    /// SQL Server的sql构造器基类：字段和QueryMatch规则同MySql.SqlBuilderBase，生成带参数(@p0...)的T-SQL
    /// </summary>
    public class SqlBuilderBase : MySql.SqlBuilderBase
    {
        #region 构造函数

        protected SqlBuilderBase()
        {
            // Both constructors set the table hint that WithNoLock appends after every table in a
            // SELECT; an empty _WithNoLock drops it.
            this._WithNoLock = "WITH(NOLOCK)";
        }
        protected SqlBuilderBase(string tableName)
            : base(tableName)
        {
            this._WithNoLock = "WITH(NOLOCK)";
        }
        #endregion

        #region 公共方法

        /// <summary>
        /// 获取sql文本
        /// </summary>
        public new string GetSql()
        {
            // The parameters built alongside the text are discarded, so the returned text holds @p
            // placeholders without their values.
            return GetSqlCommand().CommandText;
        }
        /// <summary>
        /// 获取SqlCommand，所有值都是参数
        /// </summary>
        public new DbCommand GetSqlCommand()
        {
            SqlCommand command = new SqlCommand();
            StringBuilder sql = new StringBuilder();
            // The four blocks are independent checks on _QueryOperate; any other value leaves the
            // command text empty.
            if (_QueryOperate == "SELECT")
            {
                // TOP appears only when rows are taken without skipping, e.g. _TakeNum 10 with
                // _SkipNum 0 gives "SELECT TOP 10 ..."; a skip switches to OFFSET and FETCH below.
                sql.Append("SELECT " + (_TakeNum > 0 && _SkipNum <= 0 ? "TOP " + _TakeNum + " " : "") + _QueryString
                    + " FROM " + _FromTableName + " AS " + _ShortFromTableName + WithNoLock());
                //添加连接表
                for (int i = 0; i < _JoinTableList.Count; i++)
                {
                    JoinTable joinTable = _JoinTableList[i];
                    // Join aliases are t1, t2 and so on in list order, and each join's own
                    // conditions are written right after its ON clause with that alias as prefix.
                    string shortName = "t" + (i + 1);
                    string joinName = joinTable.JoinType == JoinType.LeftJoin ? "LEFT JOIN" : joinTable.JoinType == JoinType.RightJoin ? "RIGHT JOIN" : "INNER JOIN";
                    sql.Append(" " + joinName + " " + joinTable.TableName + " AS " + shortName + WithNoLock());
                    for (int j = 0; j < joinTable.JoinMatchList.Count; j++)
                    {
                        JoinMatchInfo joinMatch = joinTable.JoinMatchList[j];
                        sql.Append((j == 0 ? " ON " : " AND ") + CreateQueryExpress(_ShortFromTableName + "." + joinMatch._FromTableField, shortName + "." + joinMatch._JoinTableField, joinMatch._MatchType));
                    }
                    AppendMatches(command, sql, joinTable.QueryMatchList, shortName + ".");
                }
                // Main-table conditions get the main alias, GROUP BY text follows, and HAVING
                // conditions get no prefix; each condition supplies its own keyword through
                // _MergeType.
                AppendMatches(command, sql, _QueryMatchList, _ShortFromTableName + ".");
                sql.Append(String.IsNullOrEmpty(_GroupByString) ? "" : " " + _GroupByString);
                AppendMatches(command, sql, _HavingMatchList, "");
                //排序与分页
                string orderBy = _OrderByString.Trim();
                if (_SkipNum > 0)
                {
                    // T-SQL needs ORDER BY for OFFSET, so ORDER BY (SELECT NULL) is used when none
                    // was given; _SkipNum 20 with _TakeNum 10 gives "OFFSET 20 ROWS FETCH NEXT 10
                    // ROWS ONLY", and without a take all remaining rows are returned.
                    sql.Append(" " + (String.IsNullOrEmpty(orderBy) ? "ORDER BY (SELECT NULL)" : orderBy) + " OFFSET " + _SkipNum + " ROWS");
                    sql.Append(_TakeNum > 0 ? " FETCH NEXT " + _TakeNum + " ROWS ONLY" : "");
                }
                else
                {
                    sql.Append(String.IsNullOrEmpty(orderBy) ? "" : " " + orderBy);
                }
            }
            if (_QueryOperate == "UPDATE")
            {
                sql.Append("UPDATE " + _FromTableName + " SET ");
                for (int i = 0; i < _SetInfoList.Count; i++)
                {
                    SetInfo setInfo = _SetInfoList[i];
                    // SET values become parameters before the WHERE conditions, so they get the
                    // lowest numbers; with _FieldName2 set the value reads as field2, expression,
                    // parameter, e.g. [Hits] = [Hits] + @p0.
                    string paraName = AddParameter(command, setInfo._FieldValue, setInfo._FieldType);
                    sql.Append((i == 0 ? "" : ", ") + DBTypeMapper.ConvertSysKeyword(setInfo._FieldName) + " = "
                        + (String.IsNullOrEmpty(setInfo._FieldName2) ? paraName : DBTypeMapper.ConvertSysKeyword(setInfo._FieldName2) + " " + setInfo._Expression + " " + paraName));
                }
                // UPDATE and DELETE render conditions without a prefix because the table has no
                // alias in these statements.
                AppendMatches(command, sql, _QueryMatchList, "");
            }
            if (_QueryOperate == "DELETE")
            {
                sql.Append("DELETE FROM " + _FromTableName);
                AppendMatches(command, sql, _QueryMatchList, "");
            }
            if (_QueryOperate == "INSERT")
            {
                List<string> fields = new List<string>();
                List<string> values = new List<string>();
                foreach (InsertInfo insertInfo in _InsertInfoList)
                {
                    fields.Add(DBTypeMapper.ConvertSysKeyword(insertInfo._FieldName));
                    values.Add(AddParameter(command, insertInfo._FieldValue, insertInfo._FieldType));
                }
                sql.Append("INSERT " + _FromTableName + " (" + String.Join(", ", fields) + ") VALUES (" + String.Join(", ", values) + ")");
                // With _IsWithIdentity the batch ends with SELECT @@IDENTITY, whose value
                // ExecuteScalar hands back to DBContext.InsertWithIdentity.
                sql.Append(_IsWithIdentity ? "; SELECT @@IDENTITY AS [IDENTITY]" : "");
            }
            command.CommandText = sql.ToString();
            return command;
        }
        #endregion

        #region 内部方法

        private string WithNoLock()
        {
            return String.IsNullOrEmpty(_WithNoLock) ? "" : " " + _WithNoLock;
        }

        /// <summary>
        /// 添加条件（WHERE/HAVING/AND/OR），值都作为参数
        /// </summary>
        private static void AppendMatches(SqlCommand command, StringBuilder sql, List<QueryMatchInfo> matchList, string prefix)
        {
            foreach (QueryMatchInfo queryMatch in matchList)
            {
                string fieldLeft = prefix + queryMatch._FieldLeft;
                // IN and NOT IN get one parameter per list value, e.g. three values give "IN (@p0,
                // @p1, @p2)".
                if (queryMatch._MatchType == MatchType.In || queryMatch._MatchType == MatchType.NotIn)
                {
                    List<string> paraNames = new List<string>();
                    foreach (string value in queryMatch._FieldValueList)
                    {
                        paraNames.Add(AddParameter(command, value, queryMatch._ParaType));
                    }
                    sql.Append(" " + queryMatch._MergeType + " " + DBTypeMapper.ConvertSysKeyword(fieldLeft)
                        + (queryMatch._MatchType == MatchType.In ? " IN (" : " NOT IN (") + String.Join(", ", paraNames) + ")");
                }
                else if (queryMatch._IsFieldMatchField)
                {
                    // A field-to-field condition uses no parameter and gives the right field the
                    // same prefix as the left.
                    sql.Append(" " + queryMatch._MergeType + " " + CreateQueryExpress(fieldLeft, prefix + queryMatch._FieldRight, queryMatch._MatchType));
                }
                else
                {
                    sql.Append(" " + queryMatch._MergeType + " " + CreateQueryParaExpress(fieldLeft, AddParameter(command, queryMatch._FieldValue, queryMatch._ParaType), queryMatch._MatchType));
                }
            }
        }

        /// <summary>
        /// 把SQL文本值（SqlBuilderHelper.TransformFieldValue）还原为参数值，按字段类型设定参数类型
        /// </summary>
        private static string AddParameter(SqlCommand command, string fieldValue, string fieldType)
        {
            // Names come from the current parameter count, so they are unique within the command
            // and numbered in order.
            string paraName = "@p" + command.Parameters.Count;
            // A quoted SQL literal is unquoted and its doubled quotes are undone, so "'it''s'"
            // becomes it's; text without surrounding quotes, such as 42, is used as is.
            string text = fieldValue.Length >= 2 && fieldValue.StartsWith("'") && fieldValue.EndsWith("'")
                ? fieldValue.Substring(1, fieldValue.Length - 2).Replace("''", "'") : fieldValue;
            SqlParameter parameter = new SqlParameter(paraName, text);
            // The type text is split on parentheses, so "NVARCHAR(50)" gives NVarChar with Size
            // 50, while "VARCHAR(MAX)" sets no size because MAX is not a number; a type text that
            // names no SqlDbType leaves the string value with an inferred type.
            string[] typeParts = (fieldType ?? "").Split('(', ')');
            SqlDbType sqlType;
            if (Enum.TryParse(typeParts[0], true, out sqlType))
            {
                parameter.SqlDbType = sqlType;
                parameter.Value = ParseValue(sqlType, text);
                int size;
                if (typeParts.Length > 1 && int.TryParse(typeParts[1], out size))
                {
                    parameter.Size = size;
                }
            }
            command.Parameters.Add(parameter);
            return paraName;
        }

        private static object ParseValue(SqlDbType sqlType, string text)
        {
            switch (sqlType)
            {
                case SqlDbType.Bit:
                    // Bit is true only for the text "1"; the Parse calls throw FormatException on
                    // text that does not fit the type, and unlisted types keep the string.
                    return text == "1";
                case SqlDbType.TinyInt:
                    return byte.Parse(text);
                case SqlDbType.SmallInt:
                    return short.Parse(text);
                case SqlDbType.Int:
                    return int.Parse(text);
                case SqlDbType.BigInt:
                    return long.Parse(text);
                case SqlDbType.Decimal:
                case SqlDbType.Money:
                    return decimal.Parse(text);
                case SqlDbType.Float:
                    return double.Parse(text);
                case SqlDbType.Real:
                    return float.Parse(text);
                case SqlDbType.DateTime:
                case SqlDbType.DateTime2:
                case SqlDbType.Date:
                case SqlDbType.SmallDateTime:
                    return DateTime.Parse(text);
                case SqlDbType.UniqueIdentifier:
                    return new Guid(text);
                default:
                    return text;
            }
        }
        #endregion
    }
}
