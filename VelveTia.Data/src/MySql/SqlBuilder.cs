/*
 * Builds database statements through a fluent chain in which every instance method records one
 * piece of the statement in state inherited from SqlBuilderBase and returns the same builder.
 * Conditions are turned into match objects by SqlBuilderHelper.CreateQueryMatch, tagged with a
 * MergeType of Where, And, Or or Having, and handed to QueryMatch. Grouped conditions, joins, SET
 * entries and INSERT entries are appended to their own lists in call order. The most recent
 * Select, Update, Delete or Insert call wins, because each one overwrites _QueryOperate and
 * _QueryString. The generic subclass adds lambda-based overloads that resolve property names
 * through PropertyExpressionParser, and it re-declares the base methods with new so that chains
 * keep the ISqlBuilder<T> type.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Data;

namespace VelveTia.Data.MySql
{
    /// <summary>
    /// SqlBuilder类主要用于完成动态拼接SQL的功能，它是一个典型的Linq语法风格实现，支持各种关键词筛选操作和灵活的表关联操作;
    /// </summary>
    public class SqlBuilder : SqlBuilderBase, ISqlBuilder
    {
        #region 构造和初始化
        /// <summary>
        /// 构造器
        /// </summary>
        public SqlBuilder()
        {

        }

        /// <summary>
        /// 构造器
        /// </summary>
        /// <param name="tableName">默认操作表</param>
        internal SqlBuilder(string tableName)
            : base(tableName)
        {
        }
        #endregion

        #region 其他设置
        /// <summary>
        /// 快速返回一个SqlBuilder
        /// </summary>
        /// <param name="tableName">默认操作表</param>
        /// <returns></returns>
        public static ISqlBuilder From(string tableName)
        {
            // This static entry point is the public way to get a builder bound to a table, because
            // the constructor that takes a table name is internal; the name is passed on to the
            // SqlBuilderBase constructor unchanged.
            return new SqlBuilder(tableName);
        }

        /// <summary>
        /// 去nolock
        /// </summary>
        /// <returns>返回 ISqlBuilder</returns>
        public ISqlBuilder RemoveWithNoLock()
        {
            // The call goes to the SqlBuilderBase version, and this method then returns the
            // builder so the setting can sit anywhere in a chain; calling it again just repeats
            // the base call.
            base.RemoveWithNoLock();

            return this;
        }

        /// <summary>
        /// 加测试identity 标识
        /// </summary>
        /// <returns>返回 ISqlBuilder</returns>
        public ISqlBuilder WithIdentity()
        {
            // This works like RemoveWithNoLock: the base class does the work and this wrapper only
            // adds the chainable return value.
            base.WithIdentity();

            return this;
        }
        #endregion

        #region 查询 构建器 表达式--匿名方式

        #region Where
        /// <summary>
        /// 属性名称对比式查找，主要用于比较不同表属性的结果集
        /// </summary>
        /// <param name="fieldLeft">属性名称1</param>
        /// <param name="fieldRight">属性名称2</param>
        /// <param name="macthType">匹配类型,默认Equal</param>
        /// <returns>ISqlBuilder</returns>
        public ISqlBuilder Where(String fieldLeft, String fieldRight, MatchType macthType)
        {
            // Column-to-column comparison: both arguments are column names and no values are
            // involved, so the helper gets only the two names and the match type; MergeType.Where
            // tags the resulting match for QueryMatch.
            QueryMatch(SqlBuilderHelper.CreateQueryMatch(MergeType.Where, fieldLeft, fieldRight, macthType));

            return this;
        }

        /// <summary>
        /// 简单查找，指定了属性名称/对应的SQLServer类型/字段长度，以及匹配方式
        /// </summary>
        /// <typeparam name="T">对应的数据类型</typeparam>
        /// <param name="field">对应的属性名称</param>
        /// <param name="sqlType">对应的SQLServer类型</param>
        /// <param name="fieldLength">对应的字段的长度</param>
        /// <param name="matchType">匹配类型,默认Equal</param>
        /// <param name="fieldValues">属性值</param>
        /// <returns>ISqlBuilder</returns>
        public ISqlBuilder Where<T>(string field, SqlDbType sqlType, int fieldLength = 0, MatchType matchType = MatchType.Equal, params T[] fieldValues)
        {
            // SqlDbType and fieldLength are forwarded as given, so the helper does not have to
            // infer a column type. Because fieldValues is params, a call such as Where<int>("Id",
            // SqlDbType.Int) reaches the helper with length 0, MatchType.Equal and an empty array.
            QueryMatch(SqlBuilderHelper.CreateQueryMatch<T>(MergeType.Where, field, sqlType, fieldLength, matchType, fieldValues));

            return this;
        }

        /// <summary>
        /// 简单查找，要求对应的属性一定要事先设置过RoleMapper特性，否则查询构建函数将无法匹配到对应的SQLServer的类型,默认长度0，默认匹配方式Equal
        /// </summary>
        /// <typeparam name="T">对应的数据类型</typeparam>
        /// <param name="field">对应的属性名称</param>
        /// <param name="matchType">匹配类型,默认Equal</param>
        /// <param name="fieldValues">属性值</param>
        /// <returns>ISqlBuilder</returns>
        public ISqlBuilder Where<T>(string field, MatchType matchType = MatchType.Equal, params T[] fieldValues)
        {
            // No SqlDbType is supplied, so the column type comes from the helper's own lookup; T
            // is inferred from the values, for example Where("Id", MatchType.Equal, 5) binds T to
            // int and passes a one-element array.
            QueryMatch(SqlBuilderHelper.CreateQueryMatch<T>(MergeType.Where, field, matchType, fieldValues));

            return this;
        }
        #endregion

        #region And
        /// <summary>
        /// 属性名称对比式查找，主要用于比较不同表属性的结果集
        /// </summary>
        /// <param name="fieldLeft">属性名称1</param>
        /// <param name="fieldRight">属性名称2</param>
        /// <param name="macthType">匹配类型,默认Equal</param>
        /// <returns>ISqlBuilder</returns>
        public ISqlBuilder And(String fieldLeft, String fieldRight, MatchType macthType)
        {
            // This behaves like the Where column comparison; the only difference is the
            // MergeType.And tag on the match.
            QueryMatch(SqlBuilderHelper.CreateQueryMatch(MergeType.And, fieldLeft, fieldRight, macthType));

            return this;
        }

        /// <summary>
        /// 简单查找，指定了属性名称/对应的SQLServer类型/字段长度，以及匹配方式
        /// </summary>
        /// <typeparam name="T">对应的数据类型</typeparam>
        /// <param name="field">对应的属性名称</param>
        /// <param name="sqlType">对应的SQLServer类型</param>
        /// <param name="fieldLength">对应的字段的长度</param>
        /// <param name="matchType">匹配类型,默认Equal</param>
        /// <param name="fieldValues">属性值</param>
        /// <returns>ISqlBuilder</returns>
        public ISqlBuilder And<T>(string field, SqlDbType sqlType, int fieldLength, MatchType matchType, params T[] fieldValues)
        {
            // Unlike the matching Where and Or overloads, every argument before fieldValues is
            // required here, so callers must always state fieldLength and matchType.
            QueryMatch(SqlBuilderHelper.CreateQueryMatch<T>(MergeType.And, field, sqlType, fieldLength, matchType, fieldValues));

            return this;
        }

        /// <summary>
        /// 简单查找，要求对应的属性一定要事先设置过RoleMapper特性，否则查询构建函数将无法匹配到对应的SQLServer的类型,默认长度0，默认匹配方式Equal
        /// </summary>
        /// <typeparam name="T">对应的数据类型</typeparam>
        /// <param name="field">对应的属性名称</param>
        /// <param name="matchType">匹配类型,默认Equal</param>
        /// <param name="fieldValues">属性值</param>
        /// <returns>ISqlBuilder</returns>
        public ISqlBuilder And<T>(string field, MatchType matchType, params T[] fieldValues)
        {
            // matchType has no default here, so a caller must always pass it before the values;
            // the match is tagged MergeType.And.
            QueryMatch(SqlBuilderHelper.CreateQueryMatch<T>(MergeType.And, field, matchType, fieldValues));

            return this;
        }

        /// <summary>
        /// 根据指定的键值对Dictionary生成一个分组表达式来查询满足条件的数据，对应的属性一定要事先设置过RoleMapper特性，否则查询构建函数将无法匹配到对应的SQLServer的类型
        /// </summary>
        /// <param name="queryGroup">查询组</param>
        /// <returns>ISqlBuilder</returns>
        public ISqlBuilder And(QueryGroup queryGroup)
        {
            // The caller's MergeType on the group is overwritten, so whatever it was set to
            // before, the group is joined with And.
            queryGroup.MergeType = MergeType.And;

            // Groups skip QueryMatch and go straight into _QueryGroupList, so their relative order
            // is the order of And(QueryGroup) and Or(QueryGroup) calls.
            _QueryGroupList.Add((queryGroup));

            return this;
        }
        #endregion

        #region Or
        /// <summary>
        /// 属性名称对比式查找，主要用于比较不同表属性的结果集
        /// </summary>
        /// <param name="fieldLeft">属性名称1</param>
        /// <param name="fieldRight">属性名称2</param>
        /// <param name="macthType">匹配类型,默认Equal</param>
        /// <returns>ISqlBuilder</returns>
        public ISqlBuilder Or(String fieldLeft, String fieldRight, MatchType macthType)
        {
            // This is the same column-to-column comparison as Where, but the match is tagged
            // MergeType.Or.
            QueryMatch(SqlBuilderHelper.CreateQueryMatch(MergeType.Or, fieldLeft, fieldRight, macthType));

            return this;
        }

        /// <summary>
        /// 简单查找，指定了属性名称/对应的SQLServer类型/字段长度，以及匹配方式
        /// </summary>
        /// <typeparam name="T">对应的数据类型</typeparam>
        /// <param name="field">对应的属性名称</param>
        /// <param name="sqlType">对应的SQLServer类型</param>
        /// <param name="fieldLength">对应的字段的长度</param>
        /// <param name="matchType">匹配类型,默认Equal</param>
        /// <param name="fieldValues">属性值</param>
        /// <returns>ISqlBuilder</returns>
        public ISqlBuilder Or<T>(string field, SqlDbType sqlType, int fieldLength = 0, MatchType matchType = MatchType.Equal, params T[] fieldValues)
        {
            // The Or form keeps the optional fieldLength and matchType defaults, so Or<int>("Id",
            // SqlDbType.Int, 0, MatchType.Equal, 1, 2) and shorter calls are both accepted.
            QueryMatch(SqlBuilderHelper.CreateQueryMatch<T>(MergeType.Or, field, sqlType, fieldLength, matchType, fieldValues));

            return this;
        }

        /// <summary>
        /// 简单查找，要求对应的属性一定要事先设置过RoleMapper特性，否则查询构建函数将无法匹配到对应的SQLServer的类型,默认长度0，默认匹配方式Equal
        /// </summary>
        /// <typeparam name="T">对应的数据类型</typeparam>
        /// <param name="field">对应的属性名称</param>
        /// <param name="matchType">匹配类型,默认Equal</param>
        /// <param name="fieldValues">属性值</param>
        /// <returns>ISqlBuilder</returns>
        public ISqlBuilder Or<T>(string field, MatchType matchType = MatchType.Equal, params T[] fieldValues)
        {
            // The column type is left to the helper, as in the untyped Where; the match is tagged
            // MergeType.Or.
            QueryMatch(SqlBuilderHelper.CreateQueryMatch<T>(MergeType.Or, field, matchType, fieldValues));

            return this;
        }

        /// <summary>
        /// 根据指定的键值对Dictionary生成一个分组表达式来查询满足条件的数据，对应的属性一定要事先设置过RoleMapper特性，否则查询构建函数将无法匹配到对应的SQLServer的类型
        /// </summary>
        /// <param name="queryGroup">查询组</param>
        /// <returns>ISqlBuilder</returns>
        public ISqlBuilder Or(QueryGroup queryGroup)
        {
            // As in And(QueryGroup), the caller's MergeType is replaced, here with Or, before the
            // group is stored.
            queryGroup.MergeType = MergeType.Or;

            // This appends to the same _QueryGroupList used by And(QueryGroup), so And and Or
            // groups are interleaved in call order.
            _QueryGroupList.Add((queryGroup));

            return this;
        }
        #endregion

        #region Having
        /// <summary>
        /// 属性名称对比式查找，主要用于比较不同表属性的结果集
        /// </summary>
        /// <param name="fieldLeft">属性名称1</param>
        /// <param name="fieldRight">属性名称2</param>
        /// <param name="macthType">匹配类型,默认Equal</param>
        /// <returns>ISqlBuilder</returns>
        public ISqlBuilder Having(String fieldLeft, String fieldRight, MatchType macthType)
        {
            // Having conditions travel the same QueryMatch path as Where conditions, and only the
            // MergeType.Having tag tells them apart.
            QueryMatch(SqlBuilderHelper.CreateQueryMatch(MergeType.Having, fieldLeft, fieldRight, macthType));

            return this;
        }

        /// <summary>
        /// 简单查找，指定了属性名称/对应的SQLServer类型/字段长度，以及匹配方式
        /// </summary>
        /// <typeparam name="T">对应的数据类型</typeparam>
        /// <param name="field">对应的属性名称</param>
        /// <param name="sqlType">对应的SQLServer类型</param>
        /// <param name="fieldLength">对应的字段的长度</param>
        /// <param name="matchType">匹配类型,默认Equal</param>
        /// <param name="fieldValues">属性值</param>
        /// <returns>ISqlBuilder</returns>
        public ISqlBuilder Having<T>(string field, SqlDbType sqlType, int fieldLength, MatchType matchType, params T[] fieldValues)
        {
            // All parameters before fieldValues are required here, as in the typed And overload.
            QueryMatch(SqlBuilderHelper.CreateQueryMatch<T>(MergeType.Having, field, sqlType, fieldLength, matchType, fieldValues));

            return this;
        }

        /// <summary>
        /// 简单查找，要求对应的属性一定要事先设置过RoleMapper特性，否则查询构建函数将无法匹配到对应的SQLServer的类型,默认长度0，默认匹配方式Equal
        /// </summary>
        /// <typeparam name="T">对应的数据类型</typeparam>
        /// <param name="field">对应的属性名称</param>
        /// <param name="matchType">匹配类型,默认Equal</param>
        /// <param name="fieldValues">属性值</param>
        /// <returns>ISqlBuilder</returns>
        public ISqlBuilder Having<T>(string field, MatchType matchType, params T[] fieldValues)
        {
            // matchType must be given explicitly; the helper infers the column type from T, and
            // the match is tagged MergeType.Having.
            QueryMatch(SqlBuilderHelper.CreateQueryMatch<T>(MergeType.Having, field, matchType, fieldValues));

            return this;
        }
        #endregion

        #region OrderBy
        /// <summary>
        /// 指定排序方式，Sql生成器规定每类操作只能有一种对应的查询语句，所以如果你的调用在一个生成器中多次，则只会生成一个有效的排序方式
        /// </summary>
        /// <param name="field">属性名称</param>
        /// <param name="sortType">排序方式</param>
        /// <returns>ISqlBuilder</returns>
        public ISqlBuilder OrderBy(string field, SortType sortType = SortType.Asc)
        {
            // The first call starts the clause and later calls append to it, so each call adds
            // another sort key. For example, OrderBy("Name") then OrderBy("Age", SortType.Desc)
            // gives "ORDER BY Name ASC , Age DESC ". Any SortType other than Asc becomes DESC. The
            // field text goes in verbatim, without a table prefix.
            if (string.IsNullOrEmpty(_OrderByString))
            {
                _OrderByString += "ORDER BY " + field + " " + (sortType == SortType.Asc ? "ASC" : "DESC") + " ";
            }
            else
            {
                _OrderByString += ", " + field + " " + (sortType == SortType.Asc ? "ASC" : "DESC") + " ";
            }

            return this;
        }
        #endregion

        #region GroupBy

        /// <summary>
        /// 分组操作，指定属性集内记录的唯一性
        /// </summary>
        /// <param name="fields">属性名称集</param>
        /// <returns>ISqlBuilder</returns>
        public ISqlBuilder GroupBy(params String[] fields)
        {
            // An empty array leaves _GroupByString untouched. Fields join the existing clause
            // across calls, so GroupBy("a", "b") then GroupBy("c") gives "GROUP BY a, b, c" with
            // no trailing space, unlike the ORDER BY text.
            if (fields.Length > 0)
            {
                for (int i = 0; i < fields.Length; i++)
                {
                    // The keyword is written only for the first field of a call and only when no
                    // clause exists yet; every other field gets a leading comma.
                    if (i == 0 && string.IsNullOrEmpty(_GroupByString))
                    {
                        _GroupByString += "GROUP BY " + fields[i];
                    }
                    else
                    {
                        _GroupByString += ", " + fields[i];
                    }
                }
            }

            return this;
        }
        #endregion

        #region Take
        /// <summary>
        /// 排序操作配合GroupBy进行操作，等效于子查询中的Top函数，Sql生成器规定每类操作只能有一种对应的查询语句，所以如果你的调用在一个生成器中多次，则只会生成一个有效的排序方式
        /// </summary>
        /// <param name="takeNum">取集合的行数</param>
        /// <returns>ISqlBuilder</returns>
        public ISqlBuilder Take(int takeNum)
        {
            // Negative counts are clamped to 0, so Take(-5) stores 0. A later call replaces the
            // earlier value instead of combining with it.
            _TakeNum = takeNum < 0 ? 0 : takeNum;

            return this;
        }
        #endregion

        #region Skip

        /// <summary>
        /// 将当前的位置偏移N行，等效于Sql生成器规定每类操作只能有一种对应的查询语句，默认从表中指定行偏移N条记录
        /// </summary>
        /// <param name="skipNum">偏移行数</param>
        /// <returns>ISqlBuilder</returns>
        public ISqlBuilder Skip(int skipNum)
        {
            // Skip(-3) stores 0 in the same way, and the last call wins.
            _SkipNum = skipNum < 0 ? 0 : skipNum;

            return this;
        }
        #endregion

        #region 连接表
        /// <summary>
        /// 左连接操作，需要指定需要连接的表、及两张表的并操作条件列表
        /// </summary>
        /// <param name="joinTable">连接数据对象</param>
        /// <returns>ISqlBuilder</returns>
        public ISqlBuilder LeftJoin(JoinTable joinTable)
        {
            // The join's JoinType is overwritten before it is stored, so the same JoinTable
            // argument passed to LeftJoin always becomes a left join; joins stay in the order they
            // were added.
            joinTable.JoinType = JoinType.LeftJoin;

            _JoinTableList.Add(joinTable);

            return this;
        }

        /// <summary>
        /// 内连接操作，需要指定需要连接的表、及两张表的并操作条件列表
        /// </summary>
        /// <param name="joinTable">连接数据对象</param>
        /// <returns>ISqlBuilder</returns>
        public ISqlBuilder InnerJoin(JoinTable joinTable)
        {
            // The same pattern as LeftJoin, with the type forced to InnerJoin.
            joinTable.JoinType = JoinType.InnerJoin;

            _JoinTableList.Add(joinTable);

            return this;
        }

        /// <summary>
        /// 右连接操作，需要指定需要连接的表、及两张表的并操作条件列表
        /// </summary>
        /// <param name="joinTable">连接数据对象</param>
        /// <returns>ISqlBuilder</returns>
        public ISqlBuilder RightJoin(JoinTable joinTable)
        {
            // The same pattern as LeftJoin, with the type forced to RightJoin.
            joinTable.JoinType = JoinType.RightJoin;

            _JoinTableList.Add(joinTable);

            return this;
        }
        #endregion

        #endregion

        #region 数据查询 构建器 表达式

        /// <summary>
        /// 进行之间查询操作，默认是*；
        /// </summary>
        /// <param name="queryString">查询语句</param>
        /// <returns>ISqlBuilder</returns>
        public ISqlBuilder Select(string queryString = "*")
        {
            // The operation is set to SELECT, which replaces any earlier Update, Delete or Insert
            // choice on this builder.
            _QueryOperate = "SELECT";
            // Both null and empty strings fall back to "*", so Select(null) and Select("") each
            // select every column; any other text is used as the column list verbatim.
            _QueryString = string.IsNullOrEmpty(queryString) ? "*" : queryString;

            return this;
        }

        /// <summary>
        /// 进行统计查询操作
        /// </summary>
        /// <returns>ISqlBuilder</returns>
        public ISqlBuilder SelectCount()
        {
            _QueryOperate = "SELECT";
            // This replaces any column list set by an earlier Select with a row count.
            _QueryString = "COUNT(1)";

            return this;
        }

        /// <summary>
        /// 进行统计求和
        /// </summary>
        /// <param name="fieldName">字段名称</param>
        /// <returns>ISqlBuilder</returns>
        public ISqlBuilder SelectSum(string fieldName)
        {
            _QueryOperate = "SELECT";
            // The field name is wrapped without checks, so SelectSum("Price") stores "SUM(Price)"
            // and an empty name stores "SUM()".
            _QueryString = "SUM(" + fieldName + ")";

            return this;
        }
        /// <summary>
        /// 进行统计求最大值
        /// </summary>
        /// <param name="fieldName">字段名称</param>
        /// <returns>ISqlBuilder</returns>
        public ISqlBuilder SelectMax(string fieldName)
        {
            _QueryOperate = "SELECT";
            // The same wrapping as SelectSum, producing for example "MAX(Price)".
            _QueryString = "MAX(" + fieldName + ")";

            return this;
        }

        /// <summary>
        /// 进行统计求最小值
        /// </summary>
        /// <param name="fieldName">字段名称</param>
        /// <returns>ISqlBuilder</returns>
        public ISqlBuilder SelectMin(string fieldName)
        {
            _QueryOperate = "SELECT";
            // The same wrapping as SelectSum, producing for example "MIN(Price)".
            _QueryString = "MIN(" + fieldName + ")";

            return this;
        }
        #endregion

        #region Update
        /// <summary>
        /// 进行修改操作
        /// </summary>
        /// <returns>ISqlBuilder</returns>
        public ISqlBuilder Update()
        {
            // The operation is switched to UPDATE, and the columns to change are supplied later
            // through Set calls.
            _QueryOperate = "UPDATE";
            // _QueryString is cleared so that a column list left by an earlier Select or aggregate
            // call does not stay on the builder.
            _QueryString = "";

            return this;
        }

        #region Set
        /// <summary>
        /// 修改表达式,可以指定更新的列/值/大类型/减少类型
        /// </summary>
        /// <typeparam name="T">更新的类型</typeparam>
        /// <param name="field">更新的列</param>
        /// <param name="fieldValue">更新的值</param>
        /// <param name="sqlType">更新的类型</param>
        /// <param name="fieldLength">更新的长度</param>
        /// <returns>ISqlBuilder</returns>
        public ISqlBuilder Set<T>(string field, T fieldValue, SqlDbType sqlType, int fieldLength = 0)
        {
            // The value is turned into text by TransformFieldValue, and the column type text comes
            // from the supplied SqlDbType and length, so no CLR type lookup takes place and no
            // exception is thrown here for unmapped types.
            _SetInfoList.Add(new SetInfo(field, TransformFieldValue(fieldValue), DBTypeMapper.ParseSqlDbTypeToFieldType(sqlType, fieldLength)));

            return this;
        }

        /// <summary>
        /// 修改表达式，可以指定更新的并列关系
        /// </summary>
        /// <typeparam name="T">更新的类型 </typeparam>
        /// <param name="field">更新的列</param>
        /// <param name="field2">更新的列2</param>
        /// <param name="expression">运算符 + - * /</param>
        /// <param name="fieldValue">更新的值</param>
        /// <param name="sqlType">更新的类型</param>
        /// <param name="fieldLength">更新的长度</param>
        /// <returns>返回 ISqlBuilder</returns>
        public ISqlBuilder Set<T>(string field, string field2, string expression, T fieldValue, SqlDbType sqlType, int fieldLength = 0)
        {
            // The second column and the operator string are stored on the SetInfo as given, next
            // to the converted value and the type derived from sqlType.
            _SetInfoList.Add(new SetInfo(field, field2, expression, TransformFieldValue(fieldValue), DBTypeMapper.ParseSqlDbTypeToFieldType(sqlType, fieldLength)));

            return this;
        }

        /// <summary>
        /// 修改表达式,可以指定更新的列/值，系统会自动进行类型转换
        /// </summary>
        /// <typeparam name="T">更新的类型</typeparam>
        /// <param name="field">更新的列</param>
        /// <param name="fieldValue">更新的值</param>
        /// <returns>返回 ISqlBuilder</returns>
        public ISqlBuilder Set<T>(string field, T fieldValue)
        {
            // The type is looked up from the static generic argument, not from the value at run
            // time, so Set<object>("Age", 5) is looked up as object, not int.
            string fieldType = DBTypeMapper.ParseClrTypeToFieldType(typeof(T));

            // When the lookup finds no match, the call stops here before anything is added to
            // _SetInfoList.
            if (string.IsNullOrEmpty(fieldType))
            {
                throw new SqlBuilderException("SqlBuilder发生异常，在进行Set操作时传入的CLR类型无法完成自动匹配，请使用带SqlDbType参数的方法，否则将导致最终生成的sql语句无效",
                    "public ISqlBuilder Set<T>(string field, T fieldValue)");
            }

            var valStr = TransformFieldValue(fieldValue);

            // Only the exact text "VARCHAR" triggers this step. The final type is then picked by
            // DBTypeMapper.MagicVarcharType from the converted value string, which is why the
            // conversion has to happen first.
            if (fieldType == "VARCHAR")
            {
                fieldType = DBTypeMapper.MagicVarcharType(valStr);
            }

            // The entry keeps the column, the converted value and the resolved type text; entries
            // accumulate in call order.
            _SetInfoList.Add(new SetInfo(field, valStr, fieldType));

            return this;
        }

        /// <summary>
        /// 修改表达式，可以指定更新的并列关系，系统会自动进行类型转换
        /// </summary>
        /// <typeparam name="T">更新的类型 </typeparam>
        /// <param name="field">更新的列</param>
        /// <param name="field2">更新的列2</param>
        /// <param name="expression">运算符 + - * /</param>
        /// <param name="fieldValue">更新的值</param>
        /// <returns>返回 ISqlBuilder</returns>
        public ISqlBuilder Set<T>(string field, string field2, string expression, T fieldValue)
        {
            // This follows the same lookup and failure rule as the two-argument Set; only the
            // stored SetInfo also carries field2 and the operator.
            string fieldType = DBTypeMapper.ParseClrTypeToFieldType(typeof(T));

            if (string.IsNullOrEmpty(fieldType))
            {
                throw new SqlBuilderException("SqlBuilder发生异常，在进行Set操作时传入的CLR类型无法完成自动匹配，请使用带SqlDbType参数的方法，否则将导致最终生成的sql语句无效",
                    "public ISqlBuilder Set<T>(string field, T fieldValue)");
            }

            var valStr = TransformFieldValue(fieldValue);

            if (fieldType == "VARCHAR")
            {
                // As in the simpler Set, the VARCHAR refinement is based on the converted value.
                fieldType = DBTypeMapper.MagicVarcharType(valStr);
            }

            // The two-column SetInfo keeps field2 and expression, and the type text was resolved
            // from T.
            _SetInfoList.Add(new SetInfo(field, field2, expression, valStr, fieldType));

            return this;
        }
        #endregion

        #endregion

        #region Delete
        /// <summary>
        /// 进行删除操作
        /// </summary>
        /// <returns>ISqlBuilder</returns>
        public ISqlBuilder Delete()
        {
            // _QueryString is cleared so a select list set earlier does not remain once the
            // operation becomes DELETE.
            _QueryOperate = "DELETE";
            _QueryString = "";

            return this;
        }
        #endregion

        #region Insert

        /// <summary>
        /// 进行插入操作
        /// </summary>
        /// <returns>ISqlBuilder</returns>
        public ISqlBuilder Insert()
        {
            // The operation becomes INSERT with an empty query string; the columns come from
            // AddInsert calls.
            _QueryOperate = "INSERT";
            _QueryString = "";

            return this;
        }

        /// <summary>
        /// 手动插入时添加额外的列信息/值对
        /// </summary>
        /// <typeparam name="T">插入的列实际类型</typeparam>
        /// <param name="field">插入的列名称</param>
        /// <param name="fieldValue">插入的值</param>
        /// <param name="sqlType">插入的列类型</param>
        /// <param name="fieldLength">插入的默认长度</param>
        /// <returns>ISqlBuilder</returns>
        public ISqlBuilder AddInsert<T>(string field, T fieldValue, SqlDbType sqlType, int fieldLength = 0)
        {
            // Type text comes from the given SqlDbType and length, so this overload works for CLR
            // types that the automatic lookup cannot map.
            _InsertInfoList.Add(new InsertInfo(field, TransformFieldValue(fieldValue), DBTypeMapper.ParseSqlDbTypeToFieldType(sqlType, fieldLength)));

            return this;
        }

        /// <summary>
        /// 手动插入时添加额外的列信息/值对
        /// </summary>
        /// <typeparam name="T">插入的列实际类型</typeparam>
        /// <param name="field">插入的列名称</param>
        /// <param name="fieldValue">插入的值</param>
        /// <returns>ISqlBuilder</returns>
        public ISqlBuilder AddInsert<T>(string field, T fieldValue)
        {
            // The lookup uses typeof(T), the static generic argument, in the same way as the
            // automatic Set.
            string fieldType = DBTypeMapper.ParseClrTypeToFieldType(typeof(T));

            if (string.IsNullOrEmpty(fieldType))
            {
                // This throws ApplicationException instead of SqlBuilderException, but
                // SqlBuilderException derives from ApplicationException, so a handler catching
                // ApplicationException covers both the Set and AddInsert failures.
                throw new ApplicationException(
                    "SqlBuilder发生异常，在进行AddInsert操作时传入的CLR类型无法完成自动匹配，请使用带SqlDbType参数的方法，否则将导致最终生成的sql语句无效");
            }

            var valStr = TransformFieldValue(fieldValue);

            if (fieldType == "VARCHAR")
            {
                // The generic VARCHAR type is narrowed from the converted value, exactly as in
                // Set.
                fieldType = DBTypeMapper.MagicVarcharType(valStr);
            }

            // Insert entries accumulate in _InsertInfoList in call order, and nothing here removes
            // duplicates of a column.
            _InsertInfoList.Add(new InsertInfo(field, valStr, fieldType));

            return this;
        }

        #endregion
    }

    /// <summary>
    /// SqlBuilder类主要用于完成动态拼接SQL的功能，它是一个典型的Linq语法风格实现，支持各种关键词筛选操作和灵活的表关联操作;
    /// </summary>
    /// <typeparam name="T">需要查询的对应的数据对象类型，主要用于进行字段的构建</typeparam>
    public class SqlBuilder<T> : SqlBuilder, ISqlBuilder<T>
    {
        /// <summary>
        /// This entity instance is handed to PropertyExpressionParser and to the helper by the
        /// overloads that pass _Item. It stays default(T) when the builder is created through the
        /// constructor or From call that takes only a table name.
        /// </summary>
        private T _Item;

        #region 构造和初始化
        /// <summary>
        /// 构造器
        /// </summary>
        /// <param name="item">对应的数据对象类型，主要用于进行字段的构建</param>
        public SqlBuilder(T item)
        {
            // Only the item is stored, so the table name stays whatever SqlBuilderBase's
            // parameterless construction leaves in place.
            _Item = item;
        }

        /// <summary>
        /// 构造器
        /// </summary>
        /// <param name="tableName">默认操作表</param>
        internal SqlBuilder(string tableName)
        {
            // The table name is written straight to the inherited _FromTableName after the
            // parameterless base constructors have run, instead of going through the base
            // constructor that takes a name; _Item stays default(T).
            _FromTableName = tableName;
        }

        /// <summary>
        /// 构造器 
        /// </summary>
        /// <param name="item">对应的数据对象类型，主要用于进行字段的构建</param>
        /// <param name="tableName">默认操作表</param>
        internal SqlBuilder(T item, string tableName)
        {
            // Both the entity and the table name are stored, which gives the _Item-based
            // expression overloads an instance to work with.
            _Item = item;
            _FromTableName = tableName;
        }

        #endregion

        #region 其他

        /// <summary>
        /// 快速返回一个SqlBuilder，只需指定表名称
        /// </summary>
        /// <param name="tableName">默认操作表，默认为object对象所对应的表名</param>
        /// <returns>返回一个SqlBuilder</returns>
        public static ISqlBuilder<T> From(string tableName)
        {
            // The builder returned here has no entity instance, so overloads that pass _Item give
            // the parser and helper default(T).
            return new SqlBuilder<T>(tableName);
        }

        /// <summary>
        /// 快速返回一个SqlBuilder，需指定表实例对象及表名
        /// </summary>
        /// <param name="item">实体对象，主要用于进行字段的构建</param>
        /// <param name="tableName">默认操作表，默认为object对象所对应的表名</param>
        /// <returns>返回一个SqlBuilder</returns>
        public static ISqlBuilder<T> From(T item, string tableName)
        {
           // This is the factory to use when the _Item-based overloads need a real instance.
           return new SqlBuilder<T>(item, tableName);
        }

        /// <summary>
        /// 去nolock
        /// </summary>
        /// <returns>返回 ISqlBuilder<T></returns>
        public ISqlBuilder<T> RemoveWithNoLock()
        {
            // This calls SqlBuilder.RemoveWithNoLock, which in turn calls the SqlBuilderBase
            // version, and then returns the builder typed as ISqlBuilder<T>.
            base.RemoveWithNoLock();

            return this;
        }

        /// <summary>
        /// 加测试identity 标识
        /// </summary>
        /// <returns>返回 ISqlBuilder<T></returns>
        public ISqlBuilder<T> WithIdentity()
        {
            // The same chaining as RemoveWithNoLock: the base call does the work and the generic
            // interface is returned.
            base.WithIdentity();

            return this;
        }


        #endregion

        #region 查询 构建器 表达式

        #region Where
        /// <summary>
        /// 常规查找，可不指定参数类型，框架将通过SqlParameter的GetDbType进行自动类型匹配
        /// </summary>
        /// <param name="express">表达式</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public ISqlBuilder<T> Where(Expression<Func<T, bool>> express)
        {
            // A boolean lambda is passed to the helper whole, with no item or separate values, and
            // the resulting match is tagged Where.
            QueryMatch(SqlBuilderHelper.CreateQueryMatch<T>(MergeType.Where, express));

            return this;
        }

        /// <summary>
        /// 简单查找，要求对应的属性一定要事先设置过RoleMapper特性，否则查询构建函数将无法匹配到对应的SQLServer的类型,默认长度0，默认匹配方式Equal
        /// </summary>
        /// <param name="express">表达式</param>
        /// <param name="matchType">匹配类型,默认Equal</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public ISqlBuilder<T> Where(Expression<Func<T, object>> express, MatchType matchType = MatchType.Equal)
        {
            // For a call with only a selector and optionally a match type, C# prefers this
            // non-params overload over the params one below, so Where(x => x.Id) lands here and
            // passes the stored _Item to the helper.
            QueryMatch(SqlBuilderHelper.CreateQueryMatch<T>(MergeType.Where, _Item, express, matchType));

            return this;
        }

        /// <summary>
        /// 简单查找，使用匿名的方式生成SQL查询条件，要求对应的属性一定要事先设置过RoleMapper特性，否则查询构建函数将无法匹配到对应的SQLServer的类型,默认长度0，默认匹配方式Equal
        /// </summary>
        /// <param name="express">表达式</param>
        /// <param name="matchType">匹配类型,默认Equal</param>
        /// <param name="fieldValues">符合条件的属性值</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public ISqlBuilder<T> Where(Expression<Func<T, object>> express, MatchType matchType = MatchType.Equal, params object[] fieldValues)
        {
           // Values are given explicitly, and _Item is not passed to the helper on this path.
           QueryMatch(SqlBuilderHelper.CreateQueryMatch<T>(MergeType.Where, express, matchType, fieldValues));

            return this;
        }

        /// <summary>
        /// 属性名称对比式查找，主要用于比较不同表属性的结果集
        /// </summary>
        /// <param name="fieldLeft">属性名称1</param>
        /// <param name="fieldRight">属性名称2</param>
        /// <param name="macthType">匹配类型,默认Equal</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public new ISqlBuilder<T> Where(String fieldLeft, String fieldRight, MatchType macthType)
        {
            // The new wrappers from here on forward to the SqlBuilder method with the same
            // signature and only change the return type, so a chain that started generic keeps the
            // lambda overloads available.
            base.Where(fieldLeft, fieldRight, macthType);

            return this;
        }

        /// <summary>
        /// 简单查找，指定了属性名称/对应的SQLServer类型/字段长度，以及匹配方式
        /// </summary>
        /// <typeparam name="K">对应的数据类型</typeparam>
        /// <param name="field">对应的属性名称</param>
        /// <param name="sqlType">对应的SQLServer类型</param>
        /// <param name="fieldLength">对应的字段的长度</param>
        /// <param name="matchType">匹配类型,默认Equal</param>
        /// <param name="fieldValues">属性值</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public new ISqlBuilder<T> Where<K>(string field, SqlDbType sqlType, int fieldLength = 0, MatchType matchType = MatchType.Equal, params K[] fieldValues)
        {
           // The call forwards to the typed base Where, with K taking the role of the base
           // method's type parameter.
           base.Where<K>(field, sqlType, fieldLength, matchType, fieldValues);

            return this;
        }

        /// <summary>
        /// 简单查找，要求对应的属性一定要事先设置过RoleMapper特性，否则查询构建函数将无法匹配到对应的SQLServer的类型,默认长度0，默认匹配方式Equal
        /// </summary>
        /// <typeparam name="K">对应的数据类型</typeparam>
        /// <param name="field">对应的属性名称</param>
        /// <param name="matchType">匹配类型,默认Equal</param>
        /// <param name="fieldValues">属性值</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public new ISqlBuilder<T> Where<K>(string field, MatchType matchType = MatchType.Equal, params K[] fieldValues)
        {
           // The call forwards to the untyped base Where; K is inferred from the values.
           base.Where<K>(field, matchType, fieldValues);

            return this;
        }
        #endregion

        #region And
        /// <summary>
        /// 常规查找，属性名称对比式查找，主要用于比较不同表属性的结果集
        /// </summary>
        /// <param name="express">表达式</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public ISqlBuilder<T> And(Expression<Func<T, bool>> express)
        {
            // The whole boolean lambda becomes a match tagged MergeType.And.
            QueryMatch(SqlBuilderHelper.CreateQueryMatch<T>(MergeType.And, express));

            return this;
        }

        /// <summary>
        /// 简单查找，要求对应的属性一定要事先设置过RoleMapper特性，否则查询构建函数将无法匹配到对应的SQLServer的类型,默认长度0，默认匹配方式Equal
        /// </summary>
        /// <param name="express">表达式</param>
        /// <param name="matchType">匹配类型,默认Equal</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public ISqlBuilder<T> And(Expression<Func<T, object>> express, MatchType matchType = MatchType.Equal)
        {
           // As with Where, a call without values binds here and passes _Item to the helper.
           QueryMatch(SqlBuilderHelper.CreateQueryMatch<T>(MergeType.And, _Item, express, matchType));

            return this;
        }

        /// <summary>
        /// 简单查找，使用匿名的方式生成SQL查询条件，要求对应的属性一定要事先设置过RoleMapper特性，否则查询构建函数将无法匹配到对应的SQLServer的类型,默认长度0，默认匹配方式Equal
        /// </summary>
        /// <param name="express">表达式</param>
        /// <param name="matchType">匹配类型,默认Equal</param>
        /// <param name="fieldValues">符合条件的属性值</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public ISqlBuilder<T> And(Expression<Func<T, object>> express, MatchType matchType = MatchType.Equal, params object[] fieldValues)
        {
            // The explicit values are passed to the helper without _Item, and the match is tagged
            // And.
            QueryMatch(SqlBuilderHelper.CreateQueryMatch<T>(MergeType.And, express, matchType, fieldValues));

            return this;
        }

        /// <summary>
        /// 属性名称对比式查找，主要用于比较不同表属性的结果集
        /// </summary>
        /// <param name="fieldLeft">属性名称1</param>
        /// <param name="fieldRight">属性名称2</param>
        /// <param name="macthType">匹配类型,默认Equal</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public new ISqlBuilder<T> And(String fieldLeft, String fieldRight, MatchType macthType)
        {
            // This forwards to the base column comparison and returns the generic interface.
            base.And(fieldLeft, fieldRight, macthType);

            return this;
        }

        /// <summary>
        /// 简单查找，指定了属性名称/对应的SQLServer类型/字段长度，以及匹配方式
        /// </summary>
        /// <typeparam name="K">对应的数据类型</typeparam>
        /// <param name="field">对应的属性名称</param>
        /// <param name="sqlType">对应的SQLServer类型</param>
        /// <param name="fieldLength">对应的字段的长度</param>
        /// <param name="matchType">匹配类型,默认Equal</param>
        /// <param name="fieldValues">属性值</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public new ISqlBuilder<T> And<K>(string field, SqlDbType sqlType, int fieldLength = 0, MatchType matchType = MatchType.Equal, params K[] fieldValues)
        {
            // Unlike the base typed And, this wrapper declares defaults for fieldLength and
            // matchType; it fills them in before the call reaches the base method, which has none.
            base.And<K>(field, sqlType, fieldLength, matchType, fieldValues);

            return this;
        }

        /// <summary>
        /// 简单查找，要求对应的属性一定要事先设置过RoleMapper特性，否则查询构建函数将无法匹配到对应的SQLServer的类型,默认长度0，默认匹配方式Equal
        /// </summary>
        /// <typeparam name="K">对应的数据类型</typeparam>
        /// <param name="field">对应的属性名称</param>
        /// <param name="matchType">匹配类型,默认Equal</param>
        /// <param name="fieldValues">属性值</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public new ISqlBuilder<T> And<K>(string field, MatchType matchType = MatchType.Equal, params K[] fieldValues)
        {
            // The wrapper adds a MatchType.Equal default that the base untyped And lacks.
            base.And<K>(field, matchType, fieldValues);

            return this;
        }

        /// <summary>
        /// 根据指定的键值对Dictionary生成一个分组表达式来查询满足条件的数据，对应的属性一定要事先设置过RoleMapper特性，否则查询构建函数将无法匹配到对应的SQLServer的类型
        /// </summary>
        /// <param name="queryGroup">查询组</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public new ISqlBuilder<T> And(QueryGroup queryGroup)
        {
            // The base method overwrites the group's MergeType with And and appends the group to
            // _QueryGroupList.
            base.And(queryGroup);

            return this;
        }
        #endregion

        #region Or

        /// <summary>
        /// Or查找，Or和And是同等级的，并会导致在分析生成SQL的时候导致And和Or也是同级操作的；所有的查询操作都是同级的不存在优先级，所以需要进行合理控制;
        /// </summary>
        /// <param name="express">表达式</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public ISqlBuilder<T> Or(Expression<Func<T, bool>> express)
        {
            // The boolean lambda becomes a match tagged MergeType.Or.
            QueryMatch(SqlBuilderHelper.CreateQueryMatch<T>(MergeType.Or, express));

            return this;
        }

        /// <summary>
        /// 简单查找，要求对应的属性一定要事先设置过RoleMapper特性，否则查询构建函数将无法匹配到对应的SQLServer的类型,默认长度0，默认匹配方式Equal
        /// </summary>
        /// <param name="express">表达式</param>
        /// <param name="matchType">匹配类型,默认Equal</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public ISqlBuilder<T> Or(Expression<Func<T, object>> express, MatchType matchType = MatchType.Equal)
        {
            // A call without values binds here and passes _Item, as in the Where and And forms.
            QueryMatch(SqlBuilderHelper.CreateQueryMatch<T>(MergeType.Or, _Item, express, matchType));

            return this;
        }

        /// <summary>
        /// 简单查找，使用匿名的方式生成SQL查询条件，要求对应的属性一定要事先设置过RoleMapper特性，否则查询构建函数将无法匹配到对应的SQLServer的类型,默认长度0，默认匹配方式Equal
        /// </summary>
        /// <param name="express">表达式</param>
        /// <param name="matchType">匹配类型,默认Equal</param>
        /// <param name="fieldValues">符合条件的属性值</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public ISqlBuilder<T> Or(Expression<Func<T, object>> express, MatchType matchType, params object[] fieldValues)
        {
            // matchType is required in this overload because it has no default.
            QueryMatch(SqlBuilderHelper.CreateQueryMatch<T>(MergeType.Or, express, matchType, fieldValues));

            return this;
        }

        /// <summary>
        /// 属性名称对比式查找，主要用于比较不同表属性的结果集
        /// </summary>
        /// <param name="fieldLeft">属性名称1</param>
        /// <param name="fieldRight">属性名称2</param>
        /// <param name="macthType">匹配类型,默认Equal</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public new ISqlBuilder<T> Or(String fieldLeft, String fieldRight, MatchType macthType)
        {
            // The call forwards to the base Or column comparison.
            base.Or(fieldLeft, fieldRight, macthType);

            return this;
        }

        /// <summary>
        /// 简单查找，指定了属性名称/对应的SQLServer类型/字段长度，以及匹配方式
        /// </summary>
        /// <typeparam name="K">对应的数据类型</typeparam>
        /// <param name="field">对应的属性名称</param>
        /// <param name="sqlType">对应的SQLServer类型</param>
        /// <param name="fieldLength">对应的字段的长度</param>
        /// <param name="matchType">匹配类型,默认Equal</param>
        /// <param name="fieldValues">属性值</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public new ISqlBuilder<T> Or<K>(string field, SqlDbType sqlType, int fieldLength = 0, MatchType matchType = MatchType.Equal, params K[] fieldValues)
        {
            // The call forwards to the typed base Or, and the defaults match those of the base
            // method.
            base.Or<K>(field, sqlType, fieldLength, matchType, fieldValues);

            return this;
        }

        /// <summary>
        /// 简单查找，要求对应的属性一定要事先设置过RoleMapper特性，否则查询构建函数将无法匹配到对应的SQLServer的类型,默认长度0，默认匹配方式Equal
        /// </summary>
        /// <typeparam name="K">对应的数据类型</typeparam>
        /// <param name="field">对应的属性名称</param>
        /// <param name="matchType">匹配类型,默认Equal</param>
        /// <param name="fieldValues">属性值</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public new ISqlBuilder<T> Or<K>(string field, MatchType matchType = MatchType.Equal, params K[] fieldValues)
        {
            // The call forwards to the untyped base Or.
            base.Or<K>(field, matchType, fieldValues);

            return this;
        }

        /// <summary>
        /// 根据指定的键值对Dictionary生成一个分组表达式来查询满足条件的数据，对应的属性一定要事先设置过RoleMapper特性，否则查询构建函数将无法匹配到对应的SQLServer的类型
        /// </summary>
        /// <param name="queryGroup">查询组</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public new ISqlBuilder<T> Or(QueryGroup queryGroup)
        {
            // The base method forces MergeType.Or on the group before storing it.
            base.Or(queryGroup);

            return this;
        }
        #endregion

        #region Having

        /// <summary>
        /// Having查询，Having和And是同等级的，所有的查询操作都是同级的不存在优先级，所以需要进行合理控制;
        /// </summary>
        /// <param name="express">表达式</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public ISqlBuilder<T> Having(Expression<Func<T, bool>> express)
        {
            // The boolean lambda becomes a match tagged MergeType.Having.
            QueryMatch(SqlBuilderHelper.CreateQueryMatch<T>(MergeType.Having, express));

            return this;
        }

        /// <summary>
        /// 简单查找，要求对应的属性一定要事先设置过RoleMapper特性，否则查询构建函数将无法匹配到对应的SQLServer的类型,默认长度0，默认匹配方式Equal
        /// </summary>
        /// <param name="express">表达式</param>
        /// <param name="matchType">匹配类型,默认Equal</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public ISqlBuilder<T> Having(Expression<Func<T, object>> express, MatchType matchType = MatchType.Equal)
        {
            // This passes _Item to the helper for a Having condition, following the same overload
            // rule as Where.
            QueryMatch(SqlBuilderHelper.CreateQueryMatch<T>(MergeType.Having, _Item, express, matchType));

            return this;
        }

        /// <summary>
        /// 简单查找，使用匿名的方式生成SQL查询条件，要求对应的属性一定要事先设置过RoleMapper特性，否则查询构建函数将无法匹配到对应的SQLServer的类型,默认长度0，默认匹配方式Equal
        /// </summary>
        /// <param name="express">表达式</param>
        /// <param name="matchType">匹配类型,默认Equal</param>
        /// <param name="fieldValues">符合条件的属性值</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public ISqlBuilder<T> Having(Expression<Func<T, object>> express, MatchType matchType, params object[] fieldValues)
        {
            // The explicit values and match type are used, with no _Item, and the match is tagged
            // Having.
            QueryMatch(SqlBuilderHelper.CreateQueryMatch<T>(MergeType.Having, express, matchType, fieldValues));

            return this;
        }


        /// <summary>
        /// 属性名称对比式查找，主要用于比较不同表属性的结果集
        /// </summary>
        /// <param name="fieldLeft">属性名称1</param>
        /// <param name="fieldRight">属性名称2</param>
        /// <param name="macthType">匹配类型,默认Equal</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public new ISqlBuilder<T> Having(String fieldLeft, String fieldRight, MatchType macthType)
        {
            // The call forwards to the base Having column comparison.
            base.Having(fieldLeft, fieldRight, macthType);

            return this;
        }

        /// <summary>
        /// 简单查找，指定了属性名称/对应的SQLServer类型/字段长度，以及匹配方式
        /// </summary>
        /// <typeparam name="K">对应的数据类型</typeparam>
        /// <param name="field">对应的属性名称</param>
        /// <param name="sqlType">对应的SQLServer类型</param>
        /// <param name="fieldLength">对应的字段的长度</param>
        /// <param name="matchType">匹配类型,默认Equal</param>
        /// <param name="fieldValues">属性值</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public new ISqlBuilder<T> Having<K>(string field, SqlDbType sqlType, int fieldLength, MatchType matchType, params K[] fieldValues)
        {
            // All parameters are required here, matching the base typed Having.
            base.Having<K>(field, sqlType, fieldLength, matchType, fieldValues);

            return this;
        }

        /// <summary>
        /// 简单查找，要求对应的属性一定要事先设置过RoleMapper特性，否则查询构建函数将无法匹配到对应的SQLServer的类型,默认长度0，默认匹配方式Equal
        /// </summary>
        /// <typeparam name="K">对应的数据类型</typeparam>
        /// <param name="field">对应的属性名称</param>
        /// <param name="matchType">匹配类型,默认Equal</param>
        /// <param name="fieldValues">属性值</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public new ISqlBuilder<T> Having<K>(string field, MatchType matchType, params K[] fieldValues)
        {
            // matchType is required, matching the base untyped Having.
            base.Having<K>(field, matchType, fieldValues);

            return this;
        }
        #endregion

        #region OrderBy
        /// <summary>
        /// 排序操作，指定对应的列，排序方式；Sql生成器规定每类操作只能有一种对应的查询语句，所以如果你的调用在一个生成器中多次，则只会生成一个有效的排序方式
        /// </summary>
        /// <param name="express">表达式</param>
        /// <param name="sortType">排序方式</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public ISqlBuilder<T> OrderBy(Expression<Func<T, object>> express, SortType sortType = SortType.Asc)
        {
            // The parser is built from the selector alone, without _Item, and only its Name is
            // used; the name goes in without a table prefix or DBTypeMapper.ConvertSysKeyword,
            // unlike the Select lambda overload.
            PropertyExpressionParser<T> expressParser = new PropertyExpressionParser<T>(express);
            string propertyName = expressParser.Name;

            if (string.IsNullOrEmpty(_OrderByString))
            {
                // This follows the same first-key and append rule as the string OrderBy, so x =>
                // x.Name followed by x => x.Age with Desc gives "ORDER BY Name ASC , Age DESC ".
                _OrderByString += "ORDER BY " + propertyName + " " + (sortType == SortType.Asc ? "ASC" : "DESC") + " ";
            }
            else
            {
                _OrderByString += ", " + propertyName + " " + (sortType == SortType.Asc ? "ASC" : "DESC") + " ";
            }

            return this;
        }

        /// <summary>
        /// 指定排序方式，Sql生成器规定每类操作只能有一种对应的查询语句，所以如果你的调用在一个生成器中多次，则只会生成一个有效的排序方式
        /// </summary>
        /// <param name="field">属性名称</param>
        /// <param name="sortType">排序方式</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public new ISqlBuilder<T> OrderBy(string field, SortType sortType = SortType.Asc)
        {
            // The call forwards to the string OrderBy, which appends to the same _OrderByString.
            base.OrderBy(field, sortType);

            return this;
        }
        #endregion

        #region GroupBy
        /// <summary>
        /// 分组操作，指定属性名称集内记录的唯一性
        /// </summary>
        /// <param name="fields">属性名称</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public new ISqlBuilder<T> GroupBy(params String[] fields)
        {
            // This repeats the base GroupBy logic instead of calling it, so it builds the same
            // clause text; a change to one copy has to be made in the other as well.
            if (fields.Length > 0)
            {
                for (int i = 0; i < fields.Length; i++)
                {
                    if (i == 0 && string.IsNullOrEmpty(_GroupByString))
                    {
                        _GroupByString += "GROUP BY " + fields[i];
                    }
                    else
                    {
                        _GroupByString += ", " + fields[i];
                    }
                }
            }

            return this;
        }

        /// <summary>
        /// 分组操作，指定属性集内记录的唯一性
        /// </summary>
        /// <param name="expressions">表达式集</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public ISqlBuilder<T> GroupBy(params Expression<Func<T, object>>[] expressions)
        {
            // The resolved property names go into the same _GroupByString as the string overload,
            // so mixing both forms continues one clause. Each selector is parsed together with
            // _Item, and Count() on the array equals its Length.
            if (expressions.Count() > 0)
            {
                for (int i = 0; i < expressions.Length; i++)
                {
                    PropertyExpressionParser<T> expressParser = new PropertyExpressionParser<T>(_Item, expressions[i]);

                    // The keyword is added only for the first selector when no clause exists yet;
                    // later selectors, and selectors from later calls, get a comma instead.
                    if (i == 0 && string.IsNullOrEmpty(_GroupByString))
                    {
                        _GroupByString += "GROUP BY " + expressParser.Name;
                    }
                    else
                    {
                        _GroupByString += ", " + expressParser.Name;
                    }
                }
            }

            return this;
        }
        #endregion

        #region Take
        /// <summary>
        /// 排序操作配合GroupBy进行操作，等效于子查询中的Top函数，Sql生成器规定每类操作只能有一种对应的查询语句，所以如果你的调用在一个生成器中多次，则只会生成一个有效的排序方式
        /// </summary>
        /// <param name="takeNum">取集合的行数</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public new ISqlBuilder<T> Take(int takeNum)
        {
            // The base method clamps negative counts to 0 and overwrites the earlier value.
            base.Take(takeNum);

            return this;
        }
        #endregion

        #region Skip
        /// <summary>
        /// 将当前的位置偏移N行，等效于Sql生成器规定每类操作只能有一种对应的查询语句，默认从表中指定行偏移N条记录
        /// </summary>
        /// <param name="skipNum">偏移行数</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public new ISqlBuilder<T> Skip(int skipNum)
        {
            // The base method clamps negative counts to 0 and overwrites the earlier value.
            base.Skip(skipNum);

            return this;
        }
        #endregion

        #region 连接表
        /// <summary>
        /// 左连接操作，指定需要连接的表实体，及两张表的并操作条件列表
        /// </summary>
        /// <param name="joinTable">连接数据对象</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public new ISqlBuilder<T> LeftJoin(JoinTable joinTable)
        {
            // The base method forces LeftJoin on the object and appends it to _JoinTableList.
            base.LeftJoin(joinTable);

            return this;
        }

        /// <summary>
        /// 内连接操作，指定需要连接的表实体，及两张表的并操作条件列表
        /// </summary>
        /// <param name="joinTable">连接数据对象</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public new ISqlBuilder<T> InnerJoin(JoinTable joinTable)
        {
            // The base method forces InnerJoin on the object and appends it.
            base.InnerJoin(joinTable);

            return this;
        }

        /// <summary>
        /// 右连接操作，指定需要连接的表实体，及两张表的并操作条件列表
        /// </summary>
        /// <param name="joinTable">连接数据对象</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public new ISqlBuilder<T> RightJoin(JoinTable joinTable)
        {
            base.RightJoin(joinTable);

            // The builder is returned as ISqlBuilder<T> after the base method has stored the right
            // join.
            return this;
        }
        #endregion

        #endregion

        #region 数据查询 构建器 表达式

        #region Select

        /// <summary>
        /// 一般查找方式，返回指定的字段，未指定字段时返回全部字段
        /// </summary>
        /// <param name="expressions">属性表达式集</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public ISqlBuilder<T> Select(params Expression<Func<T, object>>[] expressions)
        {
            // With no selectors the column list stays "*", so Select() on a generic builder
            // selects every column.
            string queryString = "*";

            if (expressions.Count() > 0)
            {
                // The string is reset so each selector can be appended with a trailing ", ", and
                // the extra separator is trimmed after the loop.
                queryString = "";

                for (int i = 0; i < expressions.Length; i++)
                {
                    PropertyExpressionParser<T> expressParser = new PropertyExpressionParser<T>(_Item, expressions[i]);

                    // Each column is qualified with _ShortFromTableName, and its name goes through
                    // DBTypeMapper.ConvertSysKeyword. For example, with short name "t" and names
                    // coming back unchanged, selectors Name and Age build "t.Name, t.Age, ".
                    queryString = queryString + _ShortFromTableName + "." + DBTypeMapper.ConvertSysKeyword(expressParser.Name) + ", ";
                }

                // Cutting the last two characters removes the final ", ", so "t.Name, t.Age, "
                // becomes "t.Name, t.Age". This step runs only when at least one selector was
                // given, so the string is never shorter than two characters here.
                queryString = queryString.Substring(0, queryString.Length - 2);
            }

            _QueryOperate = "SELECT";
            // The empty check falls back to "*" in the same way as the string Select.
            _QueryString = string.IsNullOrEmpty(queryString) ? "*" : queryString;

            return this;
        }

        /// <summary>
        /// 进行之间查询操作默认是*
        /// </summary>
        /// <param name="queryString">查询语句</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public new ISqlBuilder<T> Select(string queryString = "*")
        {
            // The call forwards to the string Select, where null or empty text becomes "*".
            base.Select(queryString);

            return this;
        }

        /// <summary>
        /// 进行统计查询操作    
        /// </summary>
        /// <returns>返回 ISqlBuilder<T></returns>
        public new ISqlBuilder<T> SelectCount()
        {
            // The call forwards to SelectCount, which stores "COUNT(1)".
            base.SelectCount();

            return this;
        }
        #region SelectSum
        /// <summary>
        /// The call forwards to the base SelectSum, which stores the name wrapped as "SUM(name)",
        /// and returns the generic interface.
        /// </summary>
        public new ISqlBuilder<T> SelectSum(string fieldName)
        {
            base.SelectSum(fieldName);

            return this;
        }

        public ISqlBuilder<T> SelectSum(Expression<Func<T, object>> express)
        {
            // The parser is built from the selector without _Item, and only the resolved name is
            // used.
            PropertyExpressionParser<T> expressParser = new PropertyExpressionParser<T>(express);

            // This goes through the generic SelectSum(string) above, so the result is the same as
            // passing the property name as text, for example "SUM(Price)".
            SelectSum(expressParser.Name);

            return this;
        }
        #endregion

        #region SelectMax

        /// <summary>
        /// 进行统计求最大值
        /// </summary>
        /// <param name="fieldName">字段名称</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public new ISqlBuilder<T> SelectMax(string fieldName)
        {
            // The call forwards to the base SelectMax, which stores "MAX(name)".
            base.SelectMax(fieldName);

            return this;
        }

        /// <summary>
        /// 进行统计求最大值
        /// </summary>
        /// <param name="express">表达式</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public ISqlBuilder<T> SelectMax(Expression<Func<T, object>> express)
        {
            PropertyExpressionParser<T> expressParser = new PropertyExpressionParser<T>(express);

            // The resolved property name goes through SelectMax(string), so x => x.Price stores
            // "MAX(Price)" with no table prefix.
            SelectMax(expressParser.Name);

            return this;
        }
        #endregion

        /// <summary>
        /// 进行统计求最小值
        /// </summary>
        /// <param name="fieldName">字段名称</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public new ISqlBuilder<T> SelectMin(string fieldName)
        {
            // The call forwards to the base SelectMin, which stores "MIN(name)".
            base.SelectMin(fieldName);

            return this;
        }

        /// <summary>
        /// 进行统计求最小值
        /// </summary>
        /// <param name="express">表达式</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public ISqlBuilder<T> SelectMin(Expression<Func<T, object>> express)
        {
            PropertyExpressionParser<T> expressParser = new PropertyExpressionParser<T>(express);

            // The resolved name goes through SelectMin(string), which produces "MIN(Price)" for x
            // => x.Price.
            SelectMin(expressParser.Name);

            return this;
        }
        #endregion

        #endregion

        #region Update
        /// <summary>
        /// 进行修改操作
        /// </summary>
        /// <returns>返回 ISqlBuilder<T></returns>
        public new ISqlBuilder<T> Update()
        {
            // The base Update sets the operation to UPDATE and clears _QueryString.
            base.Update();

            return this;
        }

        #region Set

        /// <summary>
        /// 修改表达式，可以指定更新的列 值，系统会自动进行类型转换
        /// </summary>
        /// <param name="expressions">表达式集</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public ISqlBuilder<T> Set(params Expression<Func<T, object>>[] expressions)
        {
            // Each selector is parsed with _Item, and both the type and the value come from the
            // parser. If one property type cannot be mapped, the exception stops the loop, but
            // entries already added for earlier selectors stay in _SetInfoList.
            if (expressions.Count() > 0)
            {
                for (int i = 0; i < expressions.Length; i++)
                {
                    PropertyExpressionParser<T> expressParser = new PropertyExpressionParser<T>(_Item, expressions[i]);
                    // The column type is taken from the property the parser reports, not from the
                    // run-time value.
                    Type propertyType = expressParser.Type;

                    string fieldType = DBTypeMapper.ParseClrTypeToFieldType(propertyType);

                    if (string.IsNullOrEmpty(fieldType))
                    {
                        throw new SqlBuilderException("SqlBuilder发生异常，在进行Set操作时传入的CLR类型无法完成自动匹配，请使用带SqlDbType参数的方法，否则将导致最终生成的sql语句无效",
                           "public ISqlBuilder<T> Set(params Expression<Func<T, object>>[] expressions)");
                    }

                    // The value reported by the parser is converted with the property type, so the
                    // stored text matches the column type that was looked up.
                    var valStr = TransformFieldValue(propertyType, expressParser.Value);

                    if (fieldType == "VARCHAR")
                    {
                        fieldType = DBTypeMapper.MagicVarcharType(valStr);
                    }

                    // Each SetInfo uses the parser's property name as the column name.
                    _SetInfoList.Add(new SetInfo(expressParser.Name, valStr, fieldType));
                }
            }

            return this;
        }

        /// <summary>
        /// 修改表达式，可以指定更新的列/值，系统会自动进行类型转换
        /// </summary>
        /// <param name="express">更新的列</param>
        /// <param name="fieldValue">更新的值</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public ISqlBuilder<T> Set(Expression<Func<T, object>> express, object fieldValue)
        {
            // The parser is built without _Item because the value comes from the fieldValue
            // argument; only the property's name and type are taken from the selector.
            PropertyExpressionParser<T> expressParser = new PropertyExpressionParser<T>(express);
            Type propertyType = expressParser.Type;

            string fieldType = DBTypeMapper.ParseClrTypeToFieldType(propertyType);

            if (string.IsNullOrEmpty(fieldType))
            {
                throw new SqlBuilderException("SqlBuilder发生异常，在进行Set操作时传入的CLR类型无法完成自动匹配，请使用带SqlDbType参数的方法，否则将导致最终生成的sql语句无效",
                    "public ISqlBuilder<T> Set(Expression<Func<T, object>> express, object fieldValue)");
            }

            // fieldValue is converted using the property type, not its own run-time type, so a
            // boxed value is treated as the property's type.
            var valStr = TransformFieldValue(propertyType, fieldValue);

            if (fieldType == "VARCHAR")
            {
                fieldType = DBTypeMapper.MagicVarcharType(valStr);
            }

            _SetInfoList.Add(new SetInfo(expressParser.Name, valStr, fieldType));

            return this;
        }

        /// <summary>
        /// 修改表达式，可以指定更新的并列关系，系统会自动进行类型转换
        /// </summary>
        /// <param name="express">更新的列</param>
        /// <param name="express2">更新的列2</param>
        /// <param name="expression">运算符 + - * /</param>
        /// <param name="fieldValue">更新的值</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public ISqlBuilder<T> Set(Expression<Func<T, object>> express, Expression<Func<T, object>> express2, String expression, object fieldValue)
        {
            // Both selectors are parsed, but only the first one supplies the type used for the
            // lookup and the value conversion; from the second, only its name is used.
            PropertyExpressionParser<T> expressParser = new PropertyExpressionParser<T>(express);
            PropertyExpressionParser<T> expressParser2 = new PropertyExpressionParser<T>(express2);

            Type propertyType = expressParser.Type;

            string fieldType = DBTypeMapper.ParseClrTypeToFieldType(propertyType);

            if (string.IsNullOrEmpty(fieldType))
            {
                throw new SqlBuilderException("SqlBuilder发生异常，在进行Set操作时传入的CLR类型无法完成自动匹配，请使用带SqlDbType参数的方法，否则将导致最终生成的sql语句无效",
                    "public ISqlBuilder<T> Set(Expression<Func<T, object>> express, object fieldValue)");
            }

            var valStr = TransformFieldValue(propertyType, fieldValue);

            if (fieldType == "VARCHAR")
            {
                fieldType = DBTypeMapper.MagicVarcharType(valStr);
            }

            // The SetInfo keeps both column names and the operator text alongside the converted
            // value.
            _SetInfoList.Add(new SetInfo(expressParser.Name, expressParser2.Name, expression, valStr, fieldType));

            return this;
        }

        #endregion

        /// <summary>
        /// 修改表达式，可以指定更新的列/值/大类型/减少类型
        /// </summary>
        /// <typeparam name="K">更新的类型</typeparam>
        /// <param name="field">更新的列</param>
        /// <param name="fieldValue">更新的值</param>
        /// <param name="sqlType">更新的类型</param>
        /// <param name="fieldLength">更新的长度</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public new ISqlBuilder<T> Set<K>(string field, K fieldValue, SqlDbType sqlType, int fieldLength = 0)
        {
            // The call forwards to the base Set, which takes its type text from sqlType and
            // fieldLength.
            base.Set<K>(field, fieldValue, sqlType, fieldLength);

            return this;
        }

        /// <summary>
        /// 修改表达式，可以指定更新的并列关系
        /// </summary>
        /// <typeparam name="K">更新的类型 </typeparam>
        /// <param name="field">更新的列</param>
        /// <param name="field2">更新的列2</param>
        /// <param name="expression">运算符 + - * /</param>
        /// <param name="fieldValue">更新的值</param>
        /// <param name="sqlType">更新的类型</param>
        /// <param name="fieldLength">更新的长度</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public new ISqlBuilder<T> Set<K>(string field, string field2, string expression, K fieldValue, SqlDbType sqlType, int fieldLength = 0)
        {
            // The call forwards to the base two-column Set with an explicit SqlDbType.
            base.Set<K>(field, field2, expression, fieldValue, sqlType, fieldLength);

            return this;
        }

        /// <summary>
        /// 修改表达式，可以指定更新的列/值，系统会自动进行类型转换
        /// </summary>
        /// <typeparam name="K">更新的类型</typeparam>
        /// <param name="field">更新的列</param>
        /// <param name="fieldValue">更新的值</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public new ISqlBuilder<T> Set<K>(string field, K fieldValue)
        {
            // The call forwards to the base Set, which looks up typeof(K) and throws
            // SqlBuilderException when no type is found.
            base.Set<K>(field, fieldValue);

            return this;
        }

        /// <summary>
        /// 修改表达式，可以指定更新的并列关系，系统会自动进行类型转换
        /// </summary>
        /// <typeparam name="K">更新的类型</typeparam>
        /// <param name="field">更新的列</param>
        /// <param name="field2">更新的列2</param>
        /// <param name="expression">运算符 + - * /</param>
        /// <param name="fieldValue">更新的值</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public new ISqlBuilder<T> Set<K>(string field, string field2, string expression, K fieldValue)
        {
           // The call forwards to the base two-column Set, which uses the automatic type lookup.
           base.Set<K>(field, field2, expression, fieldValue);

            return this;
        }
        #endregion

        #region Delete
        /// <summary>
        /// 进行删除操作
        /// </summary>
        /// <returns>返回 ISqlBuilder<T></returns>
        public new ISqlBuilder<T> Delete()
        {
            // The base Delete sets DELETE and clears _QueryString.
            base.Delete();

            return this;
        }
        #endregion

        #region Insert

        /// <summary>
        /// 进行插入操作
        /// </summary>
        /// <returns>返回 ISqlBuilder<T></returns>
        public new ISqlBuilder<T> Insert()
        {
            // These are the same two assignments the base Insert makes; they are set directly here
            // instead of through a base call.
            _QueryOperate = "INSERT";
            _QueryString = "";

            return this;
        }

        /// <summary>
        /// 手动插入时添加额外的列信息/值对
        /// </summary>
        /// <param name="expressions">表达式集</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public ISqlBuilder<T> AddInsert(params Expression<Func<T, object>>[] expressions)
        {
            // Each selector is parsed with _Item, and the parser's type and value are used. A type
            // that cannot be mapped throws part way through, while entries for earlier selectors
            // remain in _InsertInfoList.
            if (expressions.Count() > 0)
            {
                for (int i = 0; i < expressions.Length; i++)
                {
                    PropertyExpressionParser<T> expressParser = new PropertyExpressionParser<T>(_Item, expressions[i]);
                    Type propertyType = expressParser.Type;

                    string fieldType = DBTypeMapper.ParseClrTypeToFieldType(propertyType);

                    if (string.IsNullOrEmpty(fieldType))
                    {
                        throw new SqlBuilderException("SqlBuilder发生异常，在进行AddInsert操作时传入的CLR类型无法完成自动匹配，请使用带SqlDbType参数的方法，否则将导致最终生成的sql语句无效",
                            "public ISqlBuilder<T> AddInsert(params Expression<Func<T, object>>[] expressions)");
                    }

                    // The parser's value is converted with the property's type before the VARCHAR
                    // refinement is applied.
                    var valStr = TransformFieldValue(propertyType, expressParser.Value);

                    if (fieldType == "VARCHAR")
                    {
                        fieldType = DBTypeMapper.MagicVarcharType(valStr);
                    }

                    _InsertInfoList.Add(new InsertInfo(expressParser.Name, valStr, fieldType));
                }
            }

            return this;
        }

        /// <summary>
        /// 手动插入时添加额外的列信息/值对
        /// </summary>
        /// <param name="express">表达式</param>
        /// <param name="fieldValue">插入的值</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public ISqlBuilder<T> AddInsert(Expression<Func<T, object>> express, object fieldValue)
        {
            // The parser is given _Item even though the value comes from fieldValue; from the
            // parser, only the name and type are used here.
            PropertyExpressionParser<T> expressParser = new PropertyExpressionParser<T>(_Item, express);
            Type propertyType = expressParser.Type;

            string fieldType = DBTypeMapper.ParseClrTypeToFieldType(propertyType);

            if (string.IsNullOrEmpty(fieldType))
            {
                // As in the base AddInsert, the failure raises a plain ApplicationException
                // instead of SqlBuilderException.
                throw new ApplicationException(
                    "SqlBuilder发生异常，在进行AddInsert操作时传入的CLR类型无法完成自动匹配，请使用带SqlDbType参数的方法，否则将导致最终生成的sql语句无效");
            }

            var valStr = TransformFieldValue(propertyType, fieldValue);

            if (fieldType == "VARCHAR")
            {
                // The VARCHAR type is refined from the converted explicit value.
                fieldType = DBTypeMapper.MagicVarcharType(valStr);
            }

            _InsertInfoList.Add(new InsertInfo(expressParser.Name, valStr, fieldType));

            return this;
        }

        /// <summary>
        /// 手动插入时添加额外的列信息/值对
        /// </summary>
        /// <typeparam name="K">插入的列实际类型</typeparam>
        /// <param name="field">插入的列名称</param>
        /// <param name="fieldValue">插入的值</param>
        /// <param name="sqlType">插入的列类型</param>
        /// <param name="fieldLength">插入的默认长度</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public new ISqlBuilder<T> AddInsert<K>(string field, K fieldValue, SqlDbType sqlType, int fieldLength = 0)
        {
            // The call forwards to the base AddInsert with explicit SqlDbType and length.
            base.AddInsert<K>(field, fieldValue, sqlType, fieldLength);

            return this;
        }

        /// <summary>
        /// 手动插入时添加额外的列信息/值对
        /// </summary>
        /// <typeparam name="K">插入的列实际类型</typeparam>
        /// <param name="field">插入的列名称</param>
        /// <param name="fieldValue">插入的值</param>
        /// <returns>返回 ISqlBuilder<T></returns>
        public new ISqlBuilder<T> AddInsert<K>(string field, K fieldValue)
        {
            // The call forwards to the base AddInsert, which looks up typeof(K) and throws
            // ApplicationException when no type is found.
            base.AddInsert<K>(field, fieldValue);

            return this;
        }

        #endregion
    }
}
