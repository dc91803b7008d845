/*
 * Declares the fluent SQL builder contract in two forms. ISqlBuilder is driven only by column-name
 * strings, and ISqlBuilder<T> adds overloads that take lambda expressions over the entity type T.
 * Every building method returns the builder so calls can chain, and GetSql and GetSqlCommand read
 * out the result. ObjectQuery<T> shows the order of calls: condition, ordering, paging and value
 * calls first, then one of Select, SelectCount, SelectSum, SelectMax, SelectMin, Insert, Update or
 * Delete to fix the statement kind, after which the builder goes to a DBContext. Joins take the
 * non-generic JoinTable in both interfaces.
 */
using System.Data;
using System.Data.Common;

namespace VelveTia.Data
{
    /// <summary>
    /// SQL构造方式,无需使用泛型
    /// </summary>
    public interface ISqlBuilder
    {
        /// <summary>
        /// 获取构造后的SQL
        /// </summary>
        /// <returns>构造的SQL</returns>
        string GetSql();
        /// <summary>
        /// 获取构造后的SqlCommand
        /// </summary>
        /// <returns>构造的SqlCommand</returns>
        DbCommand GetSqlCommand();
        /// <summary>
        /// The method-level T is the type of the column value, not an entity type. The second
        /// overload fixes the parameter type with a SqlDbType and fieldLength, for example 50 for
        /// an nvarchar(50) column; fieldLength defaults to 0.
        /// </summary>
        ISqlBuilder AddInsert<T>(string field, T fieldValue);
        ISqlBuilder AddInsert<T>(string field, T fieldValue, SqlDbType sqlType, int fieldLength = 0);
        /// <summary>
        /// Column-to-column comparison with no value bound, the same shape as QueryMatchInfo's
        /// two-field form.
        /// </summary>
        ISqlBuilder And(string fieldLeft, string fieldRight, MatchType macthType);
        /// <summary>
        /// Takes a QueryGroup instead of a single comparison; Or has the matching overload.
        /// </summary>
        ISqlBuilder And(QueryGroup queryGroup);
        /// <summary>
        /// For MatchType.In or NotIn, pass several values. JoinTable routes the same arguments
        /// through SqlBuilderHelper into a QueryMatchInfo, which keeps only the first value for
        /// other match types.
        /// </summary>
        ISqlBuilder And<T>(string field, SqlDbType sqlType, int fieldLength, MatchType matchType, params T[] fieldValues);
        ISqlBuilder And<T>(string field, MatchType matchType, params T[] fieldValues);
        /// <summary>
        /// Sets the statement kind; ObjectQuery calls it last, just before execution.
        /// </summary>
        ISqlBuilder Delete();
        /// <summary>
        /// Fields are given as name strings, and any number may be passed.
        /// </summary>
        ISqlBuilder GroupBy(params string[] fields);
        /// <summary>
        /// Having takes the same three argument shapes as Where, And and Or.
        /// </summary>
        ISqlBuilder Having(string fieldLeft, string fieldRight, MatchType macthType);
        ISqlBuilder Having<T>(string field, SqlDbType sqlType, int fieldLength, MatchType matchType, params T[] fieldValues);
        ISqlBuilder Having<T>(string field, MatchType matchType, params T[] fieldValues);
        /// <summary>
        /// All three join methods take the same JoinTable type. Its internal JoinType starts as
        /// Default, the FROM form in the enum.
        /// </summary>
        ISqlBuilder InnerJoin(JoinTable joinTable);
        ISqlBuilder Insert();
        ISqlBuilder LeftJoin(JoinTable joinTable);
        ISqlBuilder Or(string fieldLeft, string fieldRight, MatchType macthType);
        ISqlBuilder Or(QueryGroup queryGroup);
        /// <summary>
        /// Unlike And, fieldLength defaults to 0 and matchType to Equal here.
        /// </summary>
        ISqlBuilder Or<T>(string field, SqlDbType sqlType, int fieldLength = 0, MatchType matchType = MatchType.Equal, params T[] fieldValues);
        ISqlBuilder Or<T>(string field, MatchType matchType = MatchType.Equal, params T[] fieldValues);
        /// <summary>
        /// Defaults to ascending; ObjectQuery&lt;T&gt; maps OrderBy and OrderByDescending onto the
        /// two SortType values.
        /// </summary>
        ISqlBuilder OrderBy(string field, SortType sortType = SortType.Asc);
        ISqlBuilder RemoveWithNoLock();
        ISqlBuilder RightJoin(JoinTable joinTable);
        /// <summary>
        /// 采用默认Select*
        /// </summary>
        /// <param name="queryString">查询SQL语句</param>
        /// <returns>创建SQL器</returns>
        ISqlBuilder Select(string queryString = "*");
        /// <summary>
        /// 采用count(*)查询总数据量
        /// </summary>
        /// <returns></returns>
        ISqlBuilder SelectCount();
        /// <summary>
        /// 采用Sum()查询合计值
        /// </summary>
        /// <param name="fieldName">合计字段名</param>
        /// <returns>创建SQL器</returns>
        ISqlBuilder SelectSum(string fieldName);
        /// <summary>
        /// 采用Max()查询最大值
        /// </summary>
        /// <param name="fieldName">查询最大值字段名</param>
        /// <returns>创建SQL器</returns>
        ISqlBuilder SelectMax(string fieldName);
        /// <summary>
        /// 采用Min()查询最小值
        /// </summary>
        /// <param name="fieldName">查询最小值字段名</param>
        /// <returns>创建SQL器</returns>
        ISqlBuilder SelectMin(string fieldName);
        /// <summary>
        /// The field2 and expression forms take a second column name and an expression string along
        /// with the value. The two-argument forms take one column and its value.
        /// </summary>
        ISqlBuilder Set<T>(string field, string field2, string expression, T fieldValue);
        ISqlBuilder Set<T>(string field, string field2, string expression, T fieldValue, SqlDbType sqlType, int fieldLength = 0);
        ISqlBuilder Set<T>(string field, T fieldValue);
        ISqlBuilder Set<T>(string field, T fieldValue, SqlDbType sqlType, int fieldLength = 0);
        /// <summary>
        /// Skip and Take take row counts; ObjectQuery passes its arguments straight through to
        /// them.
        /// </summary>
        ISqlBuilder Skip(int skipNum);
        ISqlBuilder Take(int takeNum);
        ISqlBuilder Update();
        ISqlBuilder Where(string fieldLeft, string fieldRight, MatchType macthType);
        ISqlBuilder Where<T>(string field, SqlDbType sqlType, int fieldLength = 0, MatchType matchType = MatchType.Equal, params T[] fieldValues);
        ISqlBuilder Where<T>(string field, MatchType matchType = MatchType.Equal, params T[] fieldValues);
        /// <summary>
        /// ObjectQuery.InsertWithIdentity calls this before Insert.
        /// </summary>
        ISqlBuilder WithIdentity();
    }
    /// <summary>
    /// SQL构造方式(此接口构造必须使用泛型)
    /// </summary>
    public interface ISqlBuilder<T>
    {
        /// <summary>
        /// 获取构造后的SQL
        /// </summary>
        /// <returns>构造的SQL</returns>
        string GetSql();
        /// <summary>
        /// 获取构造后的SqlCommand
        /// </summary>
        /// <returns>构造的SqlCommand</returns>
        DbCommand GetSqlCommand();
        /// <summary>
        /// In the generic interface K is the column value type, because T is the entity. The
        /// params-lambda form names columns only and carries no values, while the next form pairs
        /// one lambda with an explicit value.
        /// </summary>
        ISqlBuilder<T> AddInsert(params System.Linq.Expressions.Expression<System.Func<T, object>>[] expressions);
        ISqlBuilder<T> AddInsert(System.Linq.Expressions.Expression<System.Func<T, object>> express, object fieldValue);
        ISqlBuilder<T> AddInsert<K>(string field, K fieldValue);
        ISqlBuilder<T> AddInsert<K>(string field, K fieldValue, SqlDbType sqlType, int fieldLength = 0);
        /// <summary>
        /// Where, And, Or and Having each take three lambda shapes. One is a bool predicate such as
        /// u =&gt; u.Age &gt; 18 that carries its own comparison. One is a property selector with a
        /// match type and no values. The last is a property selector with explicit values. In
        /// JoinTable&lt;T&gt;, the no-value shape is paired with a stored instance of T.
        /// </summary>
        ISqlBuilder<T> And(System.Linq.Expressions.Expression<System.Func<T, bool>> express);
        ISqlBuilder<T> And(System.Linq.Expressions.Expression<System.Func<T, object>> express, MatchType matchType = MatchType.Equal);
        ISqlBuilder<T> And(System.Linq.Expressions.Expression<System.Func<T, object>> express, MatchType matchType = MatchType.Equal, params object[] fieldValues);
        ISqlBuilder<T> And(string fieldLeft, string fieldRight, MatchType macthType);
        ISqlBuilder<T> And(QueryGroup queryGroup);
        ISqlBuilder<T> And<K>(string field, SqlDbType sqlType, int fieldLength = 0, MatchType matchType = MatchType.Equal, params K[] fieldValues);
        ISqlBuilder<T> And<K>(string field, MatchType matchType = MatchType.Equal, params K[] fieldValues);
        ISqlBuilder<T> Delete();
        /// <summary>
        /// Groups by property lambdas or by name strings; both forms accept any number of fields.
        /// </summary>
        ISqlBuilder<T> GroupBy(params System.Linq.Expressions.Expression<System.Func<T, object>>[] expressions);
        ISqlBuilder<T> GroupBy(params string[] fields);
        ISqlBuilder<T> Having(System.Linq.Expressions.Expression<System.Func<T, bool>> express);
        ISqlBuilder<T> Having(System.Linq.Expressions.Expression<System.Func<T, object>> express, MatchType matchType = MatchType.Equal);
        ISqlBuilder<T> Having(System.Linq.Expressions.Expression<System.Func<T, object>> express, MatchType matchType, params object[] fieldValues);
        ISqlBuilder<T> Having(string fieldLeft, string fieldRight, MatchType macthType);
        ISqlBuilder<T> Having<K>(string field, SqlDbType sqlType, int fieldLength, MatchType matchType, params K[] fieldValues);
        ISqlBuilder<T> Having<K>(string field, MatchType matchType, params K[] fieldValues);
        ISqlBuilder<T> InnerJoin(JoinTable joinTable);
        ISqlBuilder<T> Insert();
        ISqlBuilder<T> LeftJoin(JoinTable joinTable);
        ISqlBuilder<T> Or(System.Linq.Expressions.Expression<System.Func<T, bool>> express);
        ISqlBuilder<T> Or(System.Linq.Expressions.Expression<System.Func<T, object>> express, MatchType matchType = MatchType.Equal);
        ISqlBuilder<T> Or(System.Linq.Expressions.Expression<System.Func<T, object>> express, MatchType matchType, params object[] fieldValues);
        ISqlBuilder<T> Or(string fieldLeft, string fieldRight, MatchType macthType);
        ISqlBuilder<T> Or(QueryGroup queryGroup);
        ISqlBuilder<T> Or<K>(string field, SqlDbType sqlType, int fieldLength = 0, MatchType matchType = MatchType.Equal, params K[] fieldValues);
        ISqlBuilder<T> Or<K>(string field, MatchType matchType = MatchType.Equal, params K[] fieldValues);
        /// <summary>
        /// Same as the string form, except the column comes from a property lambda such as u =&gt;
        /// u.Vist.
        /// </summary>
        ISqlBuilder<T> OrderBy(System.Linq.Expressions.Expression<System.Func<T, object>> express, SortType sortType = SortType.Asc);
        ISqlBuilder<T> OrderBy(string field, SortType sortType = SortType.Asc);
        ISqlBuilder<T> RemoveWithNoLock();
        ISqlBuilder<T> RightJoin(JoinTable joinTable);
        /// <summary>
        /// Lambda form of the column list. ObjectQuery passes an empty array when the caller names
        /// no columns, and the string form defaults to "*".
        /// </summary>
        ISqlBuilder<T> Select(params System.Linq.Expressions.Expression<System.Func<T, object>>[] expressions);
        ISqlBuilder<T> Select(string queryString = "*");
        ISqlBuilder<T> SelectCount();
        /// <summary>
        /// Each aggregate has a lambda form and a name form; ObjectQuery uses only the lambda
        /// forms.
        /// </summary>
        ISqlBuilder<T> SelectSum(System.Linq.Expressions.Expression<System.Func<T, object>> express);
        ISqlBuilder<T> SelectSum(string fieldName);
        ISqlBuilder<T> SelectMax(System.Linq.Expressions.Expression<System.Func<T, object>> express);
        ISqlBuilder<T> SelectMax(string fieldName);
        ISqlBuilder<T> SelectMin(System.Linq.Expressions.Expression<System.Func<T, object>> express);
        ISqlBuilder<T> SelectMin(string fieldName);
        ISqlBuilder<T> Set(params System.Linq.Expressions.Expression<System.Func<T, object>>[] expressions);
        /// <summary>
        /// Lambda counterpart of the string Set with field2 and expression; both columns are given
        /// as property selectors.
        /// </summary>
        ISqlBuilder<T> Set(System.Linq.Expressions.Expression<System.Func<T, object>> express, System.Linq.Expressions.Expression<System.Func<T, object>> express2, string expression, object fieldValue);
        ISqlBuilder<T> Set(System.Linq.Expressions.Expression<System.Func<T, object>> express, object fieldValue);
        ISqlBuilder<T> Set<K>(string field, K fieldValue);
        ISqlBuilder<T> Set<K>(string field, K fieldValue, SqlDbType sqlType, int fieldLength = 0);
        ISqlBuilder<T> Set<K>(string field, string field2, string expression, K fieldValue);
        ISqlBuilder<T> Set<K>(string field, string field2, string expression, K fieldValue, SqlDbType sqlType, int fieldLength = 0);
        ISqlBuilder<T> Skip(int skipNum);
        ISqlBuilder<T> Take(int takeNum);
        /// <summary>
        /// Fixes the statement kind. ObjectQuery.Update calls it after any Set calls and then
        /// passes the builder to the context.
        /// </summary>
        ISqlBuilder<T> Update();
        ISqlBuilder<T> Where(System.Linq.Expressions.Expression<System.Func<T, bool>> express);
        ISqlBuilder<T> Where(System.Linq.Expressions.Expression<System.Func<T, object>> express, MatchType matchType = MatchType.Equal);
        ISqlBuilder<T> Where(System.Linq.Expressions.Expression<System.Func<T, object>> express, MatchType matchType = MatchType.Equal, params object[] fieldValues);
        ISqlBuilder<T> Where(string fieldLeft, string fieldRight, MatchType macthType);
        ISqlBuilder<T> Where<K>(string field, SqlDbType sqlType, int fieldLength = 0, MatchType matchType = MatchType.Equal, params K[] fieldValues);
        ISqlBuilder<T> Where<K>(string field, MatchType matchType = MatchType.Equal, params K[] fieldValues);
        ISqlBuilder<T> WithIdentity();
    }
}
