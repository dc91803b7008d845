/*
 * Describes one table to be joined into a query: its name, the ON pairs that tie its columns to
 * the source table, and extra AND/OR conditions. Each chained call appends to a list and returns
 * the same instance. The non-generic class takes column names as strings. JoinTable<T> also
 * accepts lambda expressions over T, and it can hold an instance of T that is passed along with
 * the comparisons that take no values. Conditions are built by SqlBuilderHelper.CreateQueryMatch
 * and stored in call order. JoinType starts as Default and none of these methods change it; the
 * lists are read by the rest of the assembly through internal properties.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq.Expressions;

namespace VelveTia.Data
{
    /// <summary>
    /// 联接表
    /// </summary>
    public class JoinTable
    {
        /// <summary>
        /// Set once in the constructor and never changed afterwards; exposed read-only through
        /// TableName.
        /// </summary>
        private string _TableName;
        /// <summary>
        /// ON pairs in the order On was called. The list instance is fixed for the object's
        /// lifetime; only its contents grow.
        /// </summary>
        private List<JoinMatchInfo> _JoinMatchList;
        
        /// <summary>
        /// 表名
        /// </summary>
        public string TableName
        {
            get { return _TableName; }
        }
        /// <summary>
        /// Internal, so the assembly can read the join pairs while outside callers can only add to
        /// them through On.
        /// </summary>
        internal List<JoinMatchInfo> JoinMatchList
        {
            get { return _JoinMatchList; }
        }
        /// <summary>
        /// Unlike JoinMatchList this has an internal setter, so code inside the assembly may
        /// replace the whole list. The constructor starts it as an empty list, not null.
        /// </summary>
        internal List<QueryMatchInfo> QueryMatchList { get; set; }
        /// <summary>
        /// 联接类型
        /// </summary>
        internal JoinType JoinType { get; set; }
        /// <summary>
        /// 初始化表联接
        /// </summary>
        /// <param name="tableName">表名</param>
        public JoinTable(string tableName)
        {
            _TableName = tableName;
            // Default is the FROM-style member of JoinType. The public methods here never change
            // it, so any other join kind has to be set from inside the assembly.
            JoinType = JoinType.Default;
            _JoinMatchList = new List<JoinMatchInfo>();
            QueryMatchList = new List<QueryMatchInfo>();
        }
        /// <summary>
        /// 添加on
        /// </summary>
        /// <param name="fromTableField">原表字段</param>
        /// <param name="joinTableField">联接表字段</param>
        /// <returns></returns>
        public JoinTable On(string fromTableField, MatchType matchType, string joinTableField)
        {
            // The parameter order is from-field, match type, join-field, but JoinMatchInfo
            // receives from-field, join-field, match type; keep that mapping if either signature
            // changes. Duplicate pairs are not filtered. For example, On("Id", MatchType.Equal,
            // "UserId") stores the pair Id/UserId with Equal.
            _JoinMatchList.Add(new JoinMatchInfo(fromTableField, joinTableField, matchType));
            return this;
        }
        /// <summary>
        /// 添加and值比较
        /// </summary>
        /// <typeparam name="T">类型</typeparam>
        /// <param name="field">字段名</param>
        /// <param name="sqlType">数据类型</param>
        /// <param name="fieldLength">数据长度(如：nvarchar(50))</param>
        /// <param name="matchType">比较类型(=、>、<、like...in)</param>
        /// <param name="fieldValues">字段值</param>
        /// <returns></returns>
        public JoinTable And<T>(string field, SqlDbType sqlType, int fieldLength, MatchType matchType, params T[] fieldValues)
        {
            // Appends one condition tagged MergeType.And. The SqlDbType and length pin the
            // parameter type, for example SqlDbType.NVarChar with 50 for an nvarchar(50) column.
            // MatchType.In and NotIn are meant to take several values; when the condition ends up
            // in QueryMatchInfo's value constructor, other match types keep only the first value.
            QueryMatchList.Add(SqlBuilderHelper.CreateQueryMatch<T>(MergeType.And, field, sqlType, fieldLength, matchType, fieldValues));

            return this;
        }
        /// <summary>
        /// 添加and值比较
        /// </summary>
        /// <typeparam name="T">类型</typeparam>
        /// <param name="field">字段名</param>
        /// <param name="matchType">比较类型(=、>、<、like...in)</param>
        /// <param name="fieldValues">字段值</param>
        /// <returns></returns>
        public JoinTable And<T>(string field, MatchType matchType, params T[] fieldValues)
        {
            // Same as the typed overload but without a SqlDbType and length, so SqlBuilderHelper
            // gets only T and the values to work from.
            QueryMatchList.Add(SqlBuilderHelper.CreateQueryMatch<T>(MergeType.And, field, matchType, fieldValues));

            return this;
        }
        /// <summary>
        /// 添加and左右字段匹配
        /// </summary>
        /// <param name="fieldLeft">左侧字段</param>
        /// <param name="fieldRight">右侧字段</param>
        /// <param name="matchType"></param>
        /// <returns></returns>
        public JoinTable And(string fieldLeft, string fieldRight, MatchType matchType)
        {
            // Compares two columns instead of a column and a value, so no values are passed in.
            QueryMatchList.Add(SqlBuilderHelper.CreateQueryMatch(MergeType.And, fieldLeft, fieldRight, matchType));

            return this;
        }
        /// <summary>
        /// 添加or值比较
        /// </summary>
        /// <typeparam name="T">类型</typeparam>
        /// <param name="field">字段名</param>
        /// <param name="sqlType">数据类型</param>
        /// <param name="fieldLength">数据长度(如：nvarchar(50))</param>
        /// <param name="matchType">比较类型(=、>、<、like...in...)</param>
        /// <param name="fieldValues">字段值</param>
        /// <returns></returns>
        public JoinTable Or<T>(string field, SqlDbType sqlType, int fieldLength, MatchType matchType, params T[] fieldValues)
        {
            // Mirrors the And overload that takes the same arguments; only the stored MergeType.Or
            // differs. Its place among the other conditions follows call order.
            QueryMatchList.Add(SqlBuilderHelper.CreateQueryMatch<T>(MergeType.Or, field, sqlType, fieldLength, matchType, fieldValues));

            return this;
        }
        /// <summary>
        /// 添加or值比较
        /// </summary>
        /// <typeparam name="T">类型</typeparam>
        /// <param name="field">字段名</param>
        /// <param name="matchType">比较类型(=、>、<、like...in...)</param>
        /// <param name="fieldValues">字段值</param>
        /// <returns></returns>
        public JoinTable Or<T>(string field, MatchType matchType, params T[] fieldValues)
        {
            // Or counterpart of the untyped And overload.
            QueryMatchList.Add(SqlBuilderHelper.CreateQueryMatch<T>(MergeType.Or, field, matchType, fieldValues));

            return this;
        }
        /// <summary>
        /// 添加or左右字段匹配
        /// </summary>
        /// <param name="fieldLeft">左侧字段</param>
        /// <param name="fieldRight">右侧字段</param>
        /// <param name="matchType"></param>
        /// <returns></returns>
        public JoinTable Or(string fieldLeft, string fieldRight, MatchType matchType)
        {
            // Or counterpart of the column-to-column And overload.
            QueryMatchList.Add(SqlBuilderHelper.CreateQueryMatch(MergeType.Or, fieldLeft, fieldRight, matchType));

            return this;
        }
    }
    /// <summary>
    /// 联接表
    /// </summary>
    /// <typeparam name="T">类型</typeparam>
    public class JoinTable<T>
    {
        /// <summary>
        /// These fields mirror the non-generic JoinTable, but here QueryMatchList has no setter
        /// either, so both lists are fixed instances.
        /// </summary>
        private string _TableName;
        private List<JoinMatchInfo> _JoinMatchList;
        private List<QueryMatchInfo> _QueryMatchList;
        /// <summary>
        /// Set only by the two-argument constructor. With the table-name-only constructor it stays
        /// default(T), and that is what the value-less And/Or overloads then pass on.
        /// </summary>
        private T _Item;
        /// <summary>
        /// 表名
        /// </summary>
        public string TableName
        {
            get { return _TableName; }
        }
        internal List<JoinMatchInfo> JoinMatchList
        {
            get { return _JoinMatchList; }
        }
        internal List<QueryMatchInfo> QueryMatchList
        {
            get { return _QueryMatchList; }
        }
        /// <summary>
        /// 联接类型
        /// </summary>
        internal JoinType JoinType { get; set; }
        /// <summary>
        /// 初始化表联接
        /// </summary>
        /// <param name="tableName">表名</param>
        public JoinTable(string tableName)
        {
            _TableName = tableName;
            JoinType = JoinType.Default;
            _JoinMatchList = new List<JoinMatchInfo>();
            _QueryMatchList = new List<QueryMatchInfo>();
        }
        /// <summary>
        /// 初始化表联接
        /// </summary>
        /// <param name="item">泛型实例</param>
        /// <param name="tableName">表名</param>
        public JoinTable(T item, string tableName)
        {
            // Use this constructor when the value-less And/Or overloads are needed, because they
            // pass this instance along with the selected property.
            _Item = item;
            _TableName = tableName;
            JoinType = JoinType.Default;
            _JoinMatchList = new List<JoinMatchInfo>();
            _QueryMatchList = new List<QueryMatchInfo>();
        }
        /// <summary>
        /// 添加on
        /// </summary>
        /// <param name="fromTableField">原表字段</param>
        /// <param name="joinTableField">联接表字段</param>
        /// <returns></returns>
        public JoinTable<T> On(string fromTableField, MatchType matchType, string joinTableField)
        {
            _JoinMatchList.Add(new JoinMatchInfo(fromTableField, joinTableField, matchType));
            return this;
        }
        /// <summary>
        /// 添加and
        /// </summary>
        /// <param name="express">表达式</param>
        /// <returns></returns>
        public JoinTable<T> And(Expression<Func<T, bool>> express)
        {
            // Takes a whole predicate, such as u => u.Age > 18, and converts it with
            // SqlBuilderHelper; _Item is not used.
            _QueryMatchList.Add(SqlBuilderHelper.CreateQueryMatch(MergeType.And, express));
            return this;
        }
        /// <summary>
        /// 添加and值比较
        /// </summary>
        /// <param name="express">表达式</param>
        /// <param name="matchType">比较类型(=、>、<、like...in)</param>
        /// <returns></returns>
        public JoinTable<T> And(Expression<Func<T, object>> express, MatchType matchType = MatchType.Equal)
        {
            // Only the property is chosen by the lambda and no value is given, so _Item is passed
            // alongside it. matchType defaults to Equal.
            _QueryMatchList.Add(SqlBuilderHelper.CreateQueryMatch(MergeType.And, _Item, express, matchType));
            return this;
        }
        /// <summary>
        /// 添加and值比较
        /// </summary>
        /// <param name="express">表达式</param>
        /// <param name="matchType">比较类型(=、>、<、like...in...)</param>
        /// <param name="fieldValues">字段值</param>
        /// <returns></returns>
        public JoinTable<T> And(Expression<Func<T, object>> express, MatchType matchType = MatchType.Equal, params object[] fieldValues)
        {
            // Explicit values are supplied here, so _Item is not passed. matchType defaults to
            // Equal, and In or NotIn can take several values.
            _QueryMatchList.Add(SqlBuilderHelper.CreateQueryMatch(MergeType.And, express, matchType, fieldValues));
            return this;
        }
        /// <summary>
        /// 添加or
        /// </summary>
        /// <param name="express">表达式</param>
        /// <returns></returns>
        public JoinTable<T> Or(Expression<Func<T, bool>> express)
        {
            // Or counterpart of the predicate And; it also ignores _Item.
            _QueryMatchList.Add(SqlBuilderHelper.CreateQueryMatch(MergeType.Or, express));

            return this;
        }
        /// <summary>
        /// 添加or值比较
        /// </summary>
        /// <param name="express">表达式</param>
        /// <param name="matchType">比较类型(=、>、<、like...in...)</param>
        /// <returns></returns>
        public JoinTable<T> Or(Expression<Func<T, object>> express, MatchType matchType = MatchType.Equal)
        {
            // Or counterpart of the value-less And overload, and it likewise passes _Item.
            _QueryMatchList.Add(SqlBuilderHelper.CreateQueryMatch(MergeType.Or, _Item, express, matchType));
            return this;
        }
        /// <summary>
        /// 添加or
        /// </summary>
        /// <param name="express">表达式</param>
        /// <param name="matchType">比较类型(=、>、<、like...in...)</param>
        /// <param name="fieldValues">字段值</param>
        /// <returns></returns>
        public JoinTable<T> Or(Expression<Func<T, object>> express, MatchType matchType = MatchType.Equal, params object[] fieldValues)
        {
            // Or counterpart of the And overload that takes explicit values.
            _QueryMatchList.Add(SqlBuilderHelper.CreateQueryMatch(MergeType.Or, express, matchType, fieldValues));

            return this;
        }
    }
}
