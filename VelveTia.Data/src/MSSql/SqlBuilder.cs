/*
 * Builds SQL Server statements through a fluent API: every call records one piece of the statement
 * in state inherited from SqlBuilderBase and returns the same builder. Where, And, Or and Having
 * differ only in the MergeType they pass to SqlBuilderHelper.CreateQueryMatch, whose result
 * QueryMatch stores. OrderBy and GroupBy append clause text directly to strings. Select, Update,
 * Delete and Insert set the operation and column text, while Set and AddInsert queue SetInfo and
 * InsertInfo entries whose values pass through TransformFieldValue and whose column types come
 * from DBTypeMapper. SqlBuilder<T> adds lambda overloads that read column names, types and
 * sometimes values from a stored instance of T through PropertyExpressionParser.
 */
using System;
using System.Data;
using System.Linq;
using System.Linq.Expressions;

namespace VelveTia.Data.MSSql
{
    /// <summary>
    /// Non-generic builder that works from column names given as strings. Each method changes this
    /// instance and returns it, so a chain such as From("Orders").Select().Where(...).OrderBy(...)
    /// builds up one object rather than copies.
    /// </summary>
    public class SqlBuilder : SqlBuilderBase, ISqlBuilder
    {
        public SqlBuilder() { }

        internal SqlBuilder(string tableName)
            : base(tableName) { }

        /// <summary>
        /// Entry point when the table is known up front; the internal constructor passes the name
        /// to SqlBuilderBase, so every clause built afterwards refers to that table.
        /// </summary>
        public static ISqlBuilder From(string tableName)
        {
            return new SqlBuilder(tableName);
        }

        /// <summary>
        /// Declared with new so the chain keeps the ISqlBuilder return type; the work is done by
        /// the base method of the same name.
        /// </summary>
        public new ISqlBuilder RemoveWithNoLock()
        {
            base.RemoveWithNoLock();
            return this;
        }

        public new ISqlBuilder WithIdentity()
        {
            base.WithIdentity();
            return this;
        }

        /// <summary>
        /// Compares two columns with each other instead of a column with values, for example a join
        /// key against a filter key.
        /// </summary>
        public ISqlBuilder Where(string fieldLeft, string fieldRight, MatchType macthType)
        {
            QueryMatch(SqlBuilderHelper.CreateQueryMatch(MergeType.Where, fieldLeft, fieldRight, macthType));
            return this;
        }

        /// <summary>
        /// Column type and length are stated explicitly through SqlDbType, so the helper does not
        /// have to infer them from T; fieldLength defaults to 0 when the type has no length.
        /// </summary>
        public ISqlBuilder Where<T>(string field, SqlDbType sqlType, int fieldLength = 0, MatchType matchType = MatchType.Equal, params T[] fieldValues)
        {
            QueryMatch(SqlBuilderHelper.CreateQueryMatch<T>(MergeType.Where, field, sqlType, fieldLength, matchType, fieldValues));
            return this;
        }

        /// <summary>
        /// Same as the overload above, but the helper is left to work out the column type from T.
        /// Both overloads pass the whole fieldValues array, so several values can be attached to
        /// one condition.
        /// </summary>
        public ISqlBuilder Where<T>(string field, MatchType matchType = MatchType.Equal, params T[] fieldValues)
        {
            QueryMatch(SqlBuilderHelper.CreateQueryMatch<T>(MergeType.Where, field, matchType, fieldValues));
            return this;
        }

        /// <summary>
        /// The And, Or and Having families mirror the three Where overloads; only the MergeType
        /// constant given to CreateQueryMatch changes.
        /// </summary>
        public ISqlBuilder And(string fieldLeft, string fieldRight, MatchType macthType)
        {
            QueryMatch(SqlBuilderHelper.CreateQueryMatch(MergeType.And, fieldLeft, fieldRight, macthType));
            return this;
        }

        public ISqlBuilder And<T>(string field, SqlDbType sqlType, int fieldLength, MatchType matchType, params T[] fieldValues)
        {
            QueryMatch(SqlBuilderHelper.CreateQueryMatch<T>(MergeType.And, field, sqlType, fieldLength, matchType, fieldValues));
            return this;
        }

        public ISqlBuilder And<T>(string field, MatchType matchType, params T[] fieldValues)
        {
            QueryMatch(SqlBuilderHelper.CreateQueryMatch<T>(MergeType.And, field, matchType, fieldValues));
            return this;
        }

        /// <summary>
        /// Stamps the group with MergeType.And before adding it, overwriting any MergeType the
        /// caller set on it. The group goes straight into _QueryGroupList and does not pass through
        /// QueryMatch.
        /// </summary>
        public ISqlBuilder And(QueryGroup queryGroup)
        {
            queryGroup.MergeType = MergeType.And;
            this._QueryGroupList.Add(queryGroup);
            return this;
        }

        public ISqlBuilder Or(string fieldLeft, string fieldRight, MatchType macthType)
        {
            QueryMatch(SqlBuilderHelper.CreateQueryMatch(MergeType.Or, fieldLeft, fieldRight, macthType));
            return this;
        }

        public ISqlBuilder Or<T>(string field, SqlDbType sqlType, int fieldLength = 0, MatchType matchType = MatchType.Equal, params T[] fieldValues)
        {
            QueryMatch(SqlBuilderHelper.CreateQueryMatch<T>(MergeType.Or, field, sqlType, fieldLength, matchType, fieldValues));
            return this;
        }

        public ISqlBuilder Or<T>(string field, MatchType matchType = MatchType.Equal, params T[] fieldValues)
        {
            QueryMatch(SqlBuilderHelper.CreateQueryMatch<T>(MergeType.Or, field, matchType, fieldValues));
            return this;
        }

        /// <summary>
        /// Same as And(QueryGroup), but stamps MergeType.Or, so the last of And or Or to receive a
        /// given group decides how it is joined.
        /// </summary>
        public ISqlBuilder Or(QueryGroup queryGroup)
        {
            queryGroup.MergeType = MergeType.Or;
            this._QueryGroupList.Add(queryGroup);
            return this;
        }

        public ISqlBuilder Having(string fieldLeft, string fieldRight, MatchType macthType)
        {
            QueryMatch(SqlBuilderHelper.CreateQueryMatch(MergeType.Having, fieldLeft, fieldRight, macthType));
            return this;
        }

        public ISqlBuilder Having<T>(string field, SqlDbType sqlType, int fieldLength, MatchType matchType, params T[] fieldValues)
        {
            QueryMatch(SqlBuilderHelper.CreateQueryMatch<T>(MergeType.Having, field, sqlType, fieldLength, matchType, fieldValues));
            return this;
        }

        public ISqlBuilder Having<T>(string field, MatchType matchType, params T[] fieldValues)
        {
            QueryMatch(SqlBuilderHelper.CreateQueryMatch<T>(MergeType.Having, field, matchType, fieldValues));
            return this;
        }

        /// <summary>
        /// The first call opens the clause and later calls append with a comma. For example,
        /// OrderBy("Id").OrderBy("Name", SortType.Desc) gives "ORDER BY Id ASC , Name DESC ". Any
        /// SortType other than Asc is written as DESC.
        /// </summary>
        public ISqlBuilder OrderBy(string field, SortType sortType = SortType.Asc)
        {
            if (string.IsNullOrEmpty(this._OrderByString))
            {
                this._OrderByString += "ORDER BY " + field + " " + (sortType == SortType.Asc ? "ASC" : "DESC") + " ";
            }
            else
            {
                this._OrderByString += ", " + field + " " + (sortType == SortType.Asc ? "ASC" : "DESC") + " ";
            }
            return this;
        }

        /// <summary>
        /// Appends to any existing GROUP BY text across calls. For example, GroupBy("A", "B")
        /// followed by GroupBy("C") gives "GROUP BY A, B, C". The i == 0 test lets a second call
        /// that already has text start with a comma. An empty array leaves the clause untouched.
        /// </summary>
        public ISqlBuilder GroupBy(params string[] fields)
        {
            if (fields.Length > 0)
            {
                for (int i = 0; i < fields.Length; i++)
                {
                    if (i == 0 && string.IsNullOrEmpty(this._GroupByString))
                    {
                        this._GroupByString += "GROUP BY " + fields[i];
                    }
                    else
                    {
                        this._GroupByString += ", " + fields[i];
                    }
                }
            }
            return this;
        }

        /// <summary>
        /// Negative counts are clamped to 0, so Take(-5) stores 0. Each call replaces the previous
        /// value rather than adding to it.
        /// </summary>
        public ISqlBuilder Take(int takeNum)
        {
            this._TakeNum = takeNum < 0 ? 0 : takeNum;
            return this;
        }

        /// <summary>
        /// Clamped the same way as Take; Skip(-1) stores 0.
        /// </summary>
        public ISqlBuilder Skip(int skipNum)
        {
            this._SkipNum = skipNum < 0 ? 0 : skipNum;
            return this;
        }

        /// <summary>
        /// Sets JoinType on the passed JoinTable, overwriting any earlier value, then adds it to
        /// _JoinTableList. Joins keep the order in which they were added.
        /// </summary>
        public ISqlBuilder LeftJoin(JoinTable joinTable)
        {
            joinTable.JoinType = JoinType.LeftJoin;
            _JoinTableList.Add(joinTable);
            return this;
        }

        public ISqlBuilder InnerJoin(JoinTable joinTable)
        {
            joinTable.JoinType = JoinType.InnerJoin;
            _JoinTableList.Add(joinTable);
            return this;
        }

        public ISqlBuilder RightJoin(JoinTable joinTable)
        {
            joinTable.JoinType = JoinType.RightJoin;
            _JoinTableList.Add(joinTable);
            return this;
        }

        /// <summary>
        /// A null or empty argument falls back to "*". A later Select or Select* call replaces this
        /// column text rather than adding to it.
        /// </summary>
        public ISqlBuilder Select(string queryString = "*")
        {
            this._QueryOperate = "SELECT";
            this._QueryString = string.IsNullOrEmpty(queryString) ? "*" : queryString;
            return this;
        }

        public ISqlBuilder SelectCount()
        {
            this._QueryOperate = "SELECT";
            this._QueryString = "COUNT(1)";
            return this;
        }

        /// <summary>
        /// The field name is placed inside SUM( ) exactly as given. SelectMax and SelectMin build
        /// MAX( ) and MIN( ) the same way.
        /// </summary>
        public ISqlBuilder SelectSum(string fieldName)
        {
            this._QueryOperate = "SELECT";
            this._QueryString = "SUM(" + fieldName + ")";
            return this;
        }

        public ISqlBuilder SelectMax(string fieldName)
        {
            this._QueryOperate = "SELECT";
            this._QueryString = "MAX(" + fieldName + ")";
            return this;
        }

        public ISqlBuilder SelectMin(string fieldName)
        {
            this._QueryOperate = "SELECT";
            this._QueryString = "MIN(" + fieldName + ")";
            return this;
        }

        /// <summary>
        /// Clears _QueryString so column text left over from an earlier Select does not stay on the
        /// builder. The columns to change are supplied afterwards through Set.
        /// </summary>
        public ISqlBuilder Update()
        {
            this._QueryOperate = "UPDATE";
            this._QueryString = "";
            return this;
        }

        /// <summary>
        /// The value is converted to text by TransformFieldValue. The column type comes from the
        /// given SqlDbType and length, not from T.
        /// </summary>
        public ISqlBuilder Set<T>(string field, T fieldValue, SqlDbType sqlType, int fieldLength = 0)
        {
            this._SetInfoList.Add(new SetInfo(field,
                TransformFieldValue(fieldValue), DBTypeMapper.ParseSqlDbTypeToFieldType(sqlType, fieldLength)));
            return this;
        }

        /// <summary>
        /// Variant that also records a second field and an expression string in the SetInfo, beside
        /// the value and the column type.
        /// </summary>
        public ISqlBuilder Set<T>(string field, string field2, string expression, T fieldValue, SqlDbType sqlType, int fieldLength = 0)
        {
            this._SetInfoList.Add(new SetInfo(field, field2, expression, 
                TransformFieldValue(fieldValue), DBTypeMapper.ParseSqlDbTypeToFieldType(sqlType, fieldLength)));
            return this;
        }

        /// <summary>
        /// The column type is inferred from the compile-time type T, not from the runtime type of
        /// fieldValue. A T that DBTypeMapper cannot map makes ParseClrTypeToFieldType return empty,
        /// and the method throws SqlBuilderException before anything is added.
        /// </summary>
        public ISqlBuilder Set<T>(string field, T fieldValue)
        {
            string fieldType = DBTypeMapper.ParseClrTypeToFieldType(typeof(T));
            if (string.IsNullOrEmpty(fieldType))
            {
                throw new SqlBuilderException(
                    "SqlBuilder发生异常，在进行Set操作时传入的CLR类型无法完成自动匹配，请使用带SqlDbType参数的方法，否则将导致最终生成的sql语句无效",
                    "public ISqlBuilder Set<T>(string field, T fieldValue)");
            }
            string value = TransformFieldValue(fieldValue);
            // For VARCHAR, MagicVarcharType chooses the final type from the converted string, so
            // the value has to be converted before this check.
            if (fieldType == "VARCHAR")
            {
                fieldType = DBTypeMapper.MagicVarcharType(value);
            }
            this._SetInfoList.Add(new SetInfo(field, value, fieldType));
            return this;
        }

        /// <summary>
        /// Same inference, exception and VARCHAR handling as Set&lt;T&gt;(field, fieldValue), with
        /// the second field and expression stored as well.
        /// </summary>
        public ISqlBuilder Set<T>(string field, string field2, string expression, T fieldValue)
        {
            string fieldType = DBTypeMapper.ParseClrTypeToFieldType(typeof(T));
            if (string.IsNullOrEmpty(fieldType))
            {
                throw new SqlBuilderException(
                    "SqlBuilder发生异常，在进行Set操作时传入的CLR类型无法完成自动匹配，请使用带SqlDbType参数的方法，否则将导致最终生成的sql语句无效",
                    "public ISqlBuilder Set<T>(string field, T fieldValue)");
            }
            string value = TransformFieldValue(fieldValue);
            if (fieldType == "VARCHAR")
            {
                fieldType = DBTypeMapper.MagicVarcharType(value);
            }
            _SetInfoList.Add(new SetInfo(field, field2, expression, value, fieldType));
            return this;
        }

        /// <summary>
        /// Like Update and Insert, this resets _QueryString; the rows affected are chosen only by
        /// the conditions added.
        /// </summary>
        public ISqlBuilder Delete()
        {
            this._QueryOperate = "DELETE";
            this._QueryString = "";
            return this;
        }

        public ISqlBuilder Insert()
        {
            this._QueryOperate = "INSERT";
            this._QueryString = "";
            return this;
        }

        /// <summary>
        /// Queues one column and value for an INSERT, with the type taken from the given SqlDbType
        /// and length.
        /// </summary>
        public ISqlBuilder AddInsert<T>(string field, T fieldValue, SqlDbType sqlType, int fieldLength = 0)
        {
            this._InsertInfoList.Add(new InsertInfo(field,
                TransformFieldValue(fieldValue), DBTypeMapper.ParseSqlDbTypeToFieldType(sqlType, fieldLength)));
            return this;
        }

        /// <summary>
        /// Infers the type from T in the same way as Set&lt;T&gt;, but an unmappable type raises
        /// ApplicationException here, not SqlBuilderException, so callers catching one type will
        /// not catch the other.
        /// </summary>
        public ISqlBuilder AddInsert<T>(string field, T fieldValue)
        {
            string fieldType = DBTypeMapper.ParseClrTypeToFieldType(typeof(T));
            if (string.IsNullOrEmpty(fieldType))
            {
                throw new ApplicationException(
                    "SqlBuilder发生异常，在进行AddInsert操作时传入的CLR类型无法完成自动匹配，请使用带SqlDbType参数的方法，否则将导致最终生成的sql语句无效");
            }
            string value = TransformFieldValue(fieldValue);
            if (fieldType == "VARCHAR")
            {
                fieldType = DBTypeMapper.MagicVarcharType(value);
            }
            this._InsertInfoList.Add(new InsertInfo(field, value, fieldType));
            return this;
        }
    }

    /// <summary>
    /// Typed builder that takes column names from lambdas such as x =&gt; x.Name. _Item supplies
    /// values for the overloads that do not receive any. Methods marked new hide the base versions
    /// rather than override them, so which version runs depends on the static type of the
    /// reference; both act on the same state and return this.
    /// </summary>
    public class SqlBuilder<T> : SqlBuilder, ISqlBuilder<T>
    {
        /// <summary>
        /// Instance that the parser reads property values from. It stays default(T) when the
        /// builder is created through From(tableName).
        /// </summary>
        private T _Item;
        #region 构造函数

        public SqlBuilder(T item)
        {
            this._Item = item;
        }

        /// <summary>
        /// Assigns _FromTableName directly after the parameterless base constructor runs, leaving
        /// _Item unset.
        /// </summary>
        internal SqlBuilder(string tableName)
        {
            this._FromTableName = tableName;
        }

        internal SqlBuilder(T item, string tableName)
        {
            this._Item = item;
            this._FromTableName = tableName;
        }

        #endregion 构造函数

        public new static ISqlBuilder<T> From(string tableName)
        {
            return new SqlBuilder<T>(tableName);
        }

        /// <summary>
        /// Use this factory when conditions, Set or AddInsert should take their values from an
        /// existing object.
        /// </summary>
        public static ISqlBuilder<T> From(T item, string tableName)
        {
            return new SqlBuilder<T>(item, tableName);
        }

        public new ISqlBuilder<T> RemoveWithNoLock()
        {
            base.RemoveWithNoLock();
            return this;
        }

        public new ISqlBuilder<T> WithIdentity()
        {
            base.WithIdentity();
            return this;
        }

        /// <summary>
        /// Hands the whole predicate expression to the helper, which turns it into a condition.
        /// </summary>
        public ISqlBuilder<T> Where(Expression<Func<T, bool>> express)
        {
            QueryMatch(SqlBuilderHelper.CreateQueryMatch<T>(MergeType.Where, express));
            return this;
        }

        /// <summary>
        /// No values are passed, so the helper is given _Item to read the property's current value
        /// from. A call such as Where(x =&gt; x.Id) or Where(x =&gt; x.Id, MatchType.Equal) binds
        /// to this overload: C# prefers it to the params overload below, which matches such a call
        /// only by expanding an empty array.
        /// </summary>
        public ISqlBuilder<T> Where(Expression<Func<T, object>> express, MatchType matchType = MatchType.Equal)
        {
            QueryMatch(SqlBuilderHelper.CreateQueryMatch<T>(MergeType.Where, this._Item, express, matchType));
            return this;
        }

        /// <summary>
        /// Values come from fieldValues instead of _Item, so this overload also works on a builder
        /// created without an item.
        /// </summary>
        public ISqlBuilder<T> Where(Expression<Func<T, object>> express, MatchType matchType = MatchType.Equal, params object[] fieldValues)
        {
            QueryMatch(SqlBuilderHelper.CreateQueryMatch<T>(MergeType.Where, express, matchType, fieldValues));
            return this;
        }

        /// <summary>
        /// These new overloads only forward to SqlBuilder and return this typed, so chains keep the
        /// ISqlBuilder&lt;T&gt; methods.
        /// </summary>
        public new ISqlBuilder<T> Where(string fieldLeft, string fieldRight, MatchType macthType)
        {
            base.Where(fieldLeft, fieldRight, macthType);
            return this;
        }

        public new ISqlBuilder<T> Where<K>(string field, SqlDbType sqlType, int fieldLength = 0, MatchType matchType = MatchType.Equal, params K[] fieldValues)
        {
            base.Where<K>(field, sqlType, fieldLength, matchType, fieldValues);
            return this;
        }

        public new ISqlBuilder<T> Where<K>(string field, MatchType matchType = MatchType.Equal, params K[] fieldValues)
        {
            base.Where<K>(field, matchType, fieldValues);
            return this;
        }

        public ISqlBuilder<T> And(Expression<Func<T, bool>> express)
        {
            QueryMatch(SqlBuilderHelper.CreateQueryMatch<T>(MergeType.And, express));
            return this;
        }

        /// <summary>
        /// The And, Or and Having lambda overloads repeat the three Where forms with a different
        /// MergeType. The overloads without values read from _Item.
        /// </summary>
        public ISqlBuilder<T> And(Expression<Func<T, object>> express, MatchType matchType = MatchType.Equal)
        {
            QueryMatch(SqlBuilderHelper.CreateQueryMatch<T>(MergeType.And, this._Item, express, matchType));
            return this;
        }

        public ISqlBuilder<T> And(Expression<Func<T, object>> express, MatchType matchType = MatchType.Equal, params object[] fieldValues)
        {
            QueryMatch(SqlBuilderHelper.CreateQueryMatch<T>(MergeType.And, express, matchType, fieldValues));
            return this;
        }

        public new ISqlBuilder<T> And(string fieldLeft, string fieldRight, MatchType macthType)
        {
            base.And(fieldLeft, fieldRight, macthType);
            return this;
        }

        public new ISqlBuilder<T> And<K>(string field, SqlDbType sqlType, int fieldLength = 0, MatchType matchType = MatchType.Equal, params K[] fieldValues)
        {
            base.And<K>(field, sqlType, fieldLength, matchType, fieldValues);
            return this;
        }

        public new ISqlBuilder<T> And<K>(string field, MatchType matchType = MatchType.Equal, params K[] fieldValues)
        {
            base.And<K>(field, matchType, fieldValues);
            return this;
        }

        public new ISqlBuilder<T> And(QueryGroup queryGroup)
        {
            base.And(queryGroup);
            return this;
        }

        public ISqlBuilder<T> Or(Expression<Func<T, bool>> express)
        {
            QueryMatch(SqlBuilderHelper.CreateQueryMatch<T>(MergeType.Or, express));
            return this;
        }

        public ISqlBuilder<T> Or(Expression<Func<T, object>> express, MatchType matchType = MatchType.Equal)
        {
            QueryMatch(SqlBuilderHelper.CreateQueryMatch<T>(MergeType.Or, this._Item, express, matchType));
            return this;
        }

        public ISqlBuilder<T> Or(Expression<Func<T, object>> express, MatchType matchType, params object[] fieldValues)
        {
            QueryMatch(SqlBuilderHelper.CreateQueryMatch<T>(MergeType.Or, express, matchType, fieldValues));
            return this;
        }

        public new ISqlBuilder<T> Or(string fieldLeft, string fieldRight, MatchType macthType)
        {
            base.Or(fieldLeft, fieldRight, macthType);
            return this;
        }

        public new ISqlBuilder<T> Or<K>(string field, SqlDbType sqlType, int fieldLength = 0, MatchType matchType = MatchType.Equal, params K[] fieldValues)
        {
            base.Or<K>(field, sqlType, fieldLength, matchType, fieldValues);
            return this;
        }

        public new ISqlBuilder<T> Or<K>(string field, MatchType matchType = MatchType.Equal, params K[] fieldValues)
        {
            base.Or<K>(field, matchType, fieldValues);
            return this;
        }

        public new ISqlBuilder<T> Or(QueryGroup queryGroup)
        {
            base.Or(queryGroup);
            return this;
        }

        public ISqlBuilder<T> Having(Expression<Func<T, bool>> express)
        {
            QueryMatch(SqlBuilderHelper.CreateQueryMatch<T>(MergeType.Having, express));
            return this;
        }

        public ISqlBuilder<T> Having(Expression<Func<T, object>> express, MatchType matchType = MatchType.Equal)
        {
            QueryMatch(SqlBuilderHelper.CreateQueryMatch<T>(MergeType.Having, this._Item, express, matchType));
            return this;
        }

        public ISqlBuilder<T> Having(Expression<Func<T, object>> express, MatchType matchType, params object[] fieldValues)
        {
            QueryMatch(SqlBuilderHelper.CreateQueryMatch<T>(MergeType.Having, express, matchType, fieldValues));
            return this;
        }

        public new ISqlBuilder<T> Having(string fieldLeft, string fieldRight, MatchType macthType)
        {
            base.Having(fieldLeft, fieldRight, macthType);
            return this;
        }

        public new ISqlBuilder<T> Having<K>(string field, SqlDbType sqlType, int fieldLength, MatchType matchType, params K[] fieldValues)
        {
            base.Having<K>(field, sqlType, fieldLength, matchType, fieldValues);
            return this;
        }

        public new ISqlBuilder<T> Having<K>(string field, MatchType matchType, params K[] fieldValues)
        {
            base.Having<K>(field, matchType, fieldValues);
            return this;
        }

        /// <summary>
        /// Gets the column name from the lambda without _Item and writes the same text as the
        /// string OrderBy. For example, x =&gt; x.Id with Desc adds "ORDER BY Id DESC " or ", Id
        /// DESC ".
        /// </summary>
        public ISqlBuilder<T> OrderBy(Expression<Func<T, object>> express, SortType sortType = SortType.Asc)
        {
            PropertyExpressionParser<T> expressParser = new PropertyExpressionParser<T>(express);

            string field = expressParser.Name;
            if (string.IsNullOrEmpty(this._OrderByString))
            {
                this._OrderByString += "ORDER BY " + field + " " + (sortType == SortType.Asc ? "ASC" : "DESC") + " ";
            }
            else
            {
                this._OrderByString += ", " + field + " " + (sortType == SortType.Asc ? "ASC" : "DESC") + " ";
            }

            return this;
        }

        public new ISqlBuilder<T> OrderBy(string field, SortType sortType = SortType.Asc)
        {
            base.OrderBy(field, sortType);
            return this;
        }

        /// <summary>
        /// Repeats the base GroupBy logic on the shared _GroupByString instead of calling it, so
        /// both versions produce the same text.
        /// </summary>
        public new ISqlBuilder<T> GroupBy(params string[] fields)
        {
            if (fields.Length > 0)
            {
                for (int i = 0; i < fields.Length; i++)
                {
                    if (i == 0 && string.IsNullOrEmpty(this._GroupByString))
                    {
                        this._GroupByString += "GROUP BY " + fields[i];
                    }
                    else
                    {
                        this._GroupByString += ", " + fields[i];
                    }
                }
            }
            return this;
        }

        /// <summary>
        /// Takes each column name from a lambda, built with _Item like the other multi-column
        /// methods, and appends it with the same first-comma rule as the string version.
        /// </summary>
        public ISqlBuilder<T> GroupBy(params Expression<Func<T, object>>[] expressions)
        {
            if (expressions.Count() > 0)
            {
                for (int i = 0; i < expressions.Length; i++)
                {
                    PropertyExpressionParser<T> expressParser = new PropertyExpressionParser<T>(this._Item, expressions[i]);

                    string field = expressParser.Name;
                    if (i == 0 && string.IsNullOrEmpty(this._GroupByString))
                    {
                        this._GroupByString += "GROUP BY " + field;
                    }
                    else
                    {
                        this._GroupByString += ", " + field;
                    }
                }
            }
            return this;
        }

        public new ISqlBuilder<T> Take(int takeNum)
        {
            base.Take(takeNum);
            return this;
        }

        public new ISqlBuilder<T> Skip(int skipNum)
        {
            base.Skip(skipNum);
            return this;
        }

        public new ISqlBuilder<T> LeftJoin(JoinTable joinTable)
        {
            base.LeftJoin(joinTable);
            return this;
        }

        public new ISqlBuilder<T> InnerJoin(JoinTable joinTable)
        {
            base.InnerJoin(joinTable);
            return this;
        }

        public new ISqlBuilder<T> RightJoin(JoinTable joinTable)
        {
            base.RightJoin(joinTable);
            return this;
        }

        /// <summary>
        /// Each property name goes through ConvertSysKeyword and gets the short table name as a
        /// prefix; then the trailing ", " is cut off. With short name t and converted names N and
        /// M, the loop builds "t.N, t.M, " and Substring leaves "t.N, t.M". With no expressions the
        /// column text stays "*".
        /// </summary>
        public ISqlBuilder<T> Select(params Expression<Func<T, object>>[] expressions)
        {
            string queryString = "*";
            if (expressions.Count() > 0)
            {
                queryString = "";
                for (int i = 0; i < expressions.Length; i++)
                {
                    PropertyExpressionParser<T> expressParser = new PropertyExpressionParser<T>(this._Item, expressions[i]);

                    queryString += this._ShortFromTableName + "."
                        + DBTypeMapper.ConvertSysKeyword(expressParser.Name) + ", ";
                }

                queryString = queryString.Substring(0, queryString.Length - 2);
            }

            this._QueryOperate = "SELECT";
            // Guards the same empty case as the string Select, falling back to "*".
            this._QueryString = string.IsNullOrEmpty(queryString) ? "*" : queryString;
            return this;
        }

        public new ISqlBuilder<T> Select(string queryString = "*")
        {
            base.Select(queryString);
            return this;
        }

        public new ISqlBuilder<T> SelectCount()
        {
            base.SelectCount();
            return this;
        }

        public new ISqlBuilder<T> SelectSum(string fieldName)
        {
            base.SelectSum(fieldName);
            return this;
        }

        /// <summary>
        /// Resolves the property name, then calls the string SelectSum, which wraps it as
        /// SUM(name). The Max and Min lambda versions below work the same way.
        /// </summary>
        public ISqlBuilder<T> SelectSum(Expression<Func<T, object>> express)
        {
            PropertyExpressionParser<T> expressParser = new PropertyExpressionParser<T>(express);
            SelectSum(expressParser.Name);
            return this;
        }

        public new ISqlBuilder<T> SelectMax(string fieldName)
        {
            base.SelectMax(fieldName);
            return this;
        }

        public ISqlBuilder<T> SelectMax(Expression<Func<T, object>> express)
        {
            PropertyExpressionParser<T> expressParser = new PropertyExpressionParser<T>(express);
            SelectMax(expressParser.Name);
            return this;
        }

        public new ISqlBuilder<T> SelectMin(string fieldName)
        {
            base.SelectMin(fieldName);
            return this;
        }

        public ISqlBuilder<T> SelectMin(Expression<Func<T, object>> express)
        {
            PropertyExpressionParser<T> expressParser = new PropertyExpressionParser<T>(express);
            SelectMin(expressParser.Name);
            return this;
        }

        public new ISqlBuilder<T> Update()
        {
            base.Update();
            return this;
        }

        /// <summary>
        /// Writes every listed property of _Item as an assignment. The type comes from the
        /// property's declared type and the value from the parser reading _Item. Properties are
        /// handled in order, so if a later type cannot be mapped, the exception leaves the earlier
        /// entries already in _SetInfoList.
        /// </summary>
        public ISqlBuilder<T> Set(params Expression<Func<T, object>>[] expressions)
        {
            if (expressions.Count() > 0)
            {
                for (int i = 0; i < expressions.Length; i++)
                {
                    PropertyExpressionParser<T> expressParser = new PropertyExpressionParser<T>(this._Item, expressions[i]);

                    Type fieldType = expressParser.Type;
                    string _fieldType = DBTypeMapper.ParseClrTypeToFieldType(fieldType);
                    if (string.IsNullOrEmpty(_fieldType))
                    {
                        throw new SqlBuilderException(
                            "SqlBuilder发生异常，在进行Set操作时传入的CLR类型无法完成自动匹配，请使用带SqlDbType参数的方法，否则将导致最终生成的sql语句无效",
                            "public ISqlBuilder<T> Set(params Expression<Func<T, object>>[] expressions)");
                    }
                    // This TransformFieldValue overload takes the Type explicitly, because the
                    // value arrives as object and its static type gives no information.
                    string value = TransformFieldValue(fieldType, expressParser.Value);
                    if (_fieldType == "VARCHAR")
                    {
                        _fieldType = DBTypeMapper.MagicVarcharType(value);
                    }
                    this._SetInfoList.Add(new SetInfo(expressParser.Name, value, _fieldType));
                }
            }
            return this;
        }

        /// <summary>
        /// The parser is built without _Item, since the value is passed in. The column type still
        /// comes from the property's declared type, not from fieldValue.
        /// </summary>
        public ISqlBuilder<T> Set(Expression<Func<T, object>> express, object fieldValue)
        {
            PropertyExpressionParser<T> expressParser = new PropertyExpressionParser<T>(express);

            Type type = expressParser.Type;
            string fieldType = DBTypeMapper.ParseClrTypeToFieldType(type);
            if (string.IsNullOrEmpty(fieldType))
            {
                throw new SqlBuilderException(
                    "SqlBuilder发生异常，在进行Set操作时传入的CLR类型无法完成自动匹配，请使用带SqlDbType参数的方法，否则将导致最终生成的sql语句无效",
                    "public ISqlBuilder<T> Set(Expression<Func<T, object>> express, object fieldValue)");
            }
            string value = TransformFieldValue(type, fieldValue);
            if (fieldType == "VARCHAR")
            {
                fieldType = DBTypeMapper.MagicVarcharType(value);
            }
            this._SetInfoList.Add(new SetInfo(expressParser.Name, value, fieldType));
            return this;
        }

        /// <summary>
        /// Only the first property decides the column type and the VARCHAR handling; from the
        /// second lambda only its name is used.
        /// </summary>
        public ISqlBuilder<T> Set(Expression<Func<T, object>> express, Expression<Func<T, object>> express2, string expression, object fieldValue)
        {
            PropertyExpressionParser<T> expressParser1 = new PropertyExpressionParser<T>(express);
            PropertyExpressionParser<T> expressParser2 = new PropertyExpressionParser<T>(express2);

            Type type = expressParser1.Type;
            string fieldType = DBTypeMapper.ParseClrTypeToFieldType(type);
            if (string.IsNullOrEmpty(fieldType))
            {
                throw new SqlBuilderException(
                    "SqlBuilder发生异常，在进行Set操作时传入的CLR类型无法完成自动匹配，请使用带SqlDbType参数的方法，否则将导致最终生成的sql语句无效",
                    "public ISqlBuilder<T> Set(Expression<Func<T, object>> express, object fieldValue)");
            }
            string value = TransformFieldValue(type, fieldValue);
            if (fieldType == "VARCHAR")
            {
                fieldType = DBTypeMapper.MagicVarcharType(value);
            }
            this._SetInfoList.Add(new SetInfo(expressParser1.Name, expressParser2.Name, expression, value, fieldType));
            return this;
        }

        public new ISqlBuilder<T> Set<K>(string field, K fieldValue, SqlDbType sqlType, int fieldLength = 0)
        {
            base.Set<K>(field, fieldValue, sqlType, fieldLength);
            return this;
        }

        public new ISqlBuilder<T> Set<K>(string field, string field2, string expression, K fieldValue, SqlDbType sqlType, int fieldLength = 0)
        {
            base.Set<K>(field, field2, expression, fieldValue, sqlType, fieldLength);
            return this;
        }

        public new ISqlBuilder<T> Set<K>(string field, K fieldValue)
        {
            base.Set<K>(field, fieldValue);
            return this;
        }

        public new ISqlBuilder<T> Set<K>(string field, string field2, string expression, K fieldValue)
        {
            base.Set<K>(field, field2, expression, fieldValue);
            return this;
        }

        public new ISqlBuilder<T> Delete()
        {
            base.Delete();
            return this;
        }

        /// <summary>
        /// Sets the same state as the base Insert directly instead of delegating to it.
        /// </summary>
        public new ISqlBuilder<T> Insert()
        {
            this._QueryOperate = "INSERT";
            this._QueryString = "";
            return this;
        }

        /// <summary>
        /// Counterpart of Set(params) for INSERT: each property's name, declared type and value
        /// read from _Item become one InsertInfo. An unmappable type throws SqlBuilderException,
        /// and the columns queued before it stay in _InsertInfoList.
        /// </summary>
        public ISqlBuilder<T> AddInsert(params Expression<Func<T, object>>[] expressions)
        {
            if (expressions.Count() > 0)
            {
                for (int i = 0; i < expressions.Length; i++)
                {
                    PropertyExpressionParser<T> expressParser = new PropertyExpressionParser<T>(this._Item, expressions[i]);

                    Type fieldType = expressParser.Type;
                    string _fieldType = DBTypeMapper.ParseClrTypeToFieldType(fieldType);
                    if (string.IsNullOrEmpty(_fieldType))
                    {
                        throw new SqlBuilderException(
                            "SqlBuilder发生异常，在进行AddInsert操作时传入的CLR类型无法完成自动匹配，请使用带SqlDbType参数的方法，否则将导致最终生成的sql语句无效",
                            "public ISqlBuilder<T> AddInsert(params Expression<Func<T, object>>[] expressions)");
                    }
                    string value = TransformFieldValue(fieldType, expressParser.Value);
                    if (_fieldType == "VARCHAR")
                    {
                        _fieldType = DBTypeMapper.MagicVarcharType(value);
                    }
                    this._InsertInfoList.Add(new InsertInfo(expressParser.Name, value, _fieldType));
                }
            }
            return this;
        }

        /// <summary>
        /// The value comes from fieldValue, but the parser is still built with _Item. An unmappable
        /// type raises ApplicationException here, unlike the params overload above.
        /// </summary>
        public ISqlBuilder<T> AddInsert(Expression<Func<T, object>> express, object fieldValue)
        {
            PropertyExpressionParser<T> expressParser = new PropertyExpressionParser<T>(this._Item, express);

            Type type = expressParser.Type;
            string fieldType = DBTypeMapper.ParseClrTypeToFieldType(type);
            if (string.IsNullOrEmpty(fieldType))
            {
                throw new ApplicationException(
                    "SqlBuilder发生异常，在进行AddInsert操作时传入的CLR类型无法完成自动匹配，请使用带SqlDbType参数的方法，否则将导致最终生成的sql语句无效");
            }
            string value = TransformFieldValue(type, fieldValue);
            if (fieldType == "VARCHAR")
            {
                fieldType = DBTypeMapper.MagicVarcharType(value);
            }
            this._InsertInfoList.Add(new InsertInfo(expressParser.Name, value, fieldType));
            return this;
        }

        public new ISqlBuilder<T> AddInsert<K>(string field, K fieldValue, SqlDbType sqlType, int fieldLength = 0)
        {
            base.AddInsert<K>(field, fieldValue, sqlType, fieldLength);
            return this;
        }

        public new ISqlBuilder<T> AddInsert<K>(string field, K fieldValue)
        {
            base.AddInsert<K>(field, fieldValue);
            return this;
        }
    }
}
