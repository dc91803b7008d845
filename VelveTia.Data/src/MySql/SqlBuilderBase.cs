/*
 * Collects the parts of one SQL statement in internal fields and renders them as a MySQL
 * prepared-statement script. Derived builders and other code in the assembly fill the fields. The
 * QueryMatch overloads sort each condition into the WHERE or HAVING list, and they use
 * _LastMergeType to reject a second Where, a second Having, or an And/Or that has nothing before
 * it. CreateSql then walks the fields for the chosen operation. It writes ?-prefixed placeholder
 * names into the quoted statement body and collects, in the same order, one SET line per value and
 * the EXECUTE ... USING name list. GetSql and GetSqlCommand both return that script text.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;

namespace VelveTia.Data.MySql
{
    /// <summary>
    /// sql构造器基类
    /// </summary>
    public class SqlBuilderBase
    {
        #region 字段

        /// <summary>
        /// Operation name. CreateSql compares it against exactly SELECT, UPDATE, DELETE and INSERT,
        /// so any other text, including lowercase, yields an empty script.
        /// </summary>
        internal string _QueryOperate;
        /// <summary>
        /// Column list written verbatim after SELECT, defaulting to *. Only the SELECT branch reads
        /// it.
        /// </summary>
        internal string _QueryString;
        /// <summary>
        /// Both this and _GroupByString are appended as they are after a line break, with no
        /// keyword added. The stored text therefore has to carry its own ORDER BY or GROUP BY, and
        /// an empty string means the clause is left out.
        /// </summary>
        internal string _OrderByString;
        internal string _GroupByString;
        /// <summary>
        /// Row count for LIMIT, where 0 means no limit. _SkipNum is the offset and is emitted only
        /// together with a positive take count, so a skip with a take of 0 produces no LIMIT at
        /// all.
        /// </summary>
        internal int _TakeNum;
        internal int _SkipNum;
        /// <summary>
        /// Table name written verbatim. SELECT adds AS with _ShortFromTableName, while UPDATE,
        /// DELETE and INSERT use the name bare.
        /// </summary>
        internal string _FromTableName;
        /// <summary>
        /// Alias of the main table. Joined tables are aliased t1, t2 and so on by their position in
        /// the list. In SELECT, WHERE fields and the left side of every join condition are prefixed
        /// with this alias.
        /// </summary>
        internal string _ShortFromTableName; //t0
        internal string _WithNoLock;
        internal bool _IsWithIdentity;
        /// <summary>
        /// Join definitions, rendered in list order. Each one's position decides its alias.
        /// </summary>
        internal List<JoinTable> _JoinTableList;
        /// <summary>
        /// The Where condition followed by the And/Or conditions made after it, in call order.
        /// Every entry's MergeType name is printed in front of it, so the first one supplies the
        /// WHERE keyword.
        /// </summary>
        internal List<QueryMatchInfo> _QueryMatchList;
        /// <summary>
        /// The Having condition followed by the And/Or conditions made after it, in call order.
        /// </summary>
        internal List<QueryMatchInfo> _HavingMatchList;
        internal List<QueryGroup> _QueryGroupList;
        /// <summary>
        /// Column assignments for UPDATE. _InsertInfoList holds the column values for INSERT. Each
        /// entry in either list consumes one placeholder.
        /// </summary>
        internal List<SetInfo> _SetInfoList;
        internal List<InsertInfo> _InsertInfoList;
        /// <summary>
        /// Last Where or Having accepted by QueryMatch. And/Or never change it, so it tells which
        /// list the next And/Or joins. It stays Null until the first Where or Having.
        /// </summary>
        internal MergeType _LastMergeType;
        #endregion

        #region 构造函数

        /// <summary>
        /// Sets every list to empty and the operation to SELECT * with no table, so a builder that
        /// only receives a table name renders a plain select of all columns. Being protected, it
        /// can only run as part of constructing a derived type.
        /// </summary>
        protected SqlBuilderBase()
        {
            this._OrderByString = "";
            this._GroupByString = "";
            this._WithNoLock = "";
            this._IsWithIdentity = false;
            this._QueryOperate = "SELECT";
            this._QueryString = "*";
            this._LastMergeType = MergeType.Null;
            this._JoinTableList = new List<JoinTable>();
            this._QueryMatchList = new List<QueryMatchInfo>();
            this._HavingMatchList = new List<QueryMatchInfo>();
            this._QueryGroupList = new List<QueryGroup>();
            this._SetInfoList = new List<SetInfo>();
            this._InsertInfoList = new List<InsertInfo>();
            this._FromTableName = "";
            this._ShortFromTableName = "t0";
            this._TakeNum = 0;
            this._SkipNum = 0;
        }
        /// <summary>
        /// Chains to the parameterless constructor first so all defaults exist, then stores the
        /// table name over the empty default.
        /// </summary>
        protected SqlBuilderBase(string tableName)
            : this()
        {
            this._FromTableName = tableName;
        }
        #endregion

        #region 访问器

        /// <summary>
        /// Empties _WithNoLock and returns this same instance so calls can be chained.
        /// </summary>
        public SqlBuilderBase RemoveWithNoLock()
        {
            this._WithNoLock = "";
            return this;
        }
        /// <summary>
        /// Turns on _IsWithIdentity and returns the same instance for chaining. Nothing in this
        /// class resets the flag.
        /// </summary>
        public SqlBuilderBase WithIdentity()
        {
            this._IsWithIdentity = true;
            return this;
        }
        #endregion

        #region 内部方法

        /// <summary>
        /// Files a field-against-value condition, with fieldValues handed to QueryMatchInfo. Worked
        /// order: Where(a) puts a in _QueryMatchList and sets _LastMergeType to Where, then And(b)
        /// follows it into the same list. Having(c) starts _HavingMatchList and switches
        /// _LastMergeType to Having, so a following Or(d) lands in the having list. A later
        /// Where(e) throws because _QueryMatchList already holds two entries.
        /// </summary>
        internal void QueryMatch(string fieldLeft, string paraType, MatchType matchType, MergeType mergeType, params string[] fieldValues)
        {
            switch (mergeType)
            {
                case MergeType.Where:
                    // And/Or can only reach this list after a Where has been accepted, so the
                    // single Where entry is always its first element. CreateSql relies on that
                    // order to print Where before any And or Or.
                    if (_QueryMatchList.Count > 0)
                    {
                        throw new SqlBuilderException("SqlBuilder发生异常，在进行Where操作前已进行过Where操作，这将导致最终生成的sql语句无效", "public void QueryMatch(string fieldLeft, string paraType, MatchType matchType, MergeType mergeType, params string[] fieldValues)");
                    }
                    _QueryMatchList.Add(new QueryMatchInfo(fieldLeft, paraType, matchType, mergeType, fieldValues));
                    break;
                case MergeType.And:
                    // An And before any Where or Having has no clause to join, so it is rejected.
                    // Otherwise it goes to whichever list the last Where or Having opened.
                    if (_LastMergeType == MergeType.Null)
                    {
                        throw new SqlBuilderException("SqlBuilder发生异常，在进行And操作前未进行Where或Having操作，这将导致最终生成的sql语句无效", "public void QueryMatch(string fieldLeft, string paraType, MatchType matchType, MergeType mergeType, params string[] fieldValues)");
                    }
                    (_LastMergeType == MergeType.Having ? _HavingMatchList : _QueryMatchList).Add(new QueryMatchInfo(fieldLeft, paraType, matchType, mergeType, fieldValues));
                    break;
                case MergeType.Or:
                    // Or follows the same rule as And and is placed in the same list.
                    if (_LastMergeType == MergeType.Null)
                    {
                        throw new SqlBuilderException("SqlBuilder发生异常，在进行Or操作前未进行Where或Having操作，这将导致最终生成的sql语句无效", "public void QueryMatch(string fieldLeft, string paraType, MatchType matchType, MergeType mergeType, params string[] fieldValues)");
                    }
                    (_LastMergeType == MergeType.Having ? _HavingMatchList : _QueryMatchList).Add(new QueryMatchInfo(fieldLeft, paraType, matchType, mergeType, fieldValues));
                    break;
                case MergeType.Having:
                    // Only one Having may open the having list. It does not require an earlier
                    // Where.
                    if (_HavingMatchList.Count > 0)
                    {
                        throw new SqlBuilderException("SqlBuilder发生异常，在进行Having操作前已进行过Having操作，这将导致最终生成的sql语句无效", "public void QueryMatch(string fieldLeft, string paraType, MatchType matchType, MergeType mergeType, params string[] fieldValues)");
                    }
                    _HavingMatchList.Add(new QueryMatchInfo(fieldLeft, paraType, matchType, mergeType, fieldValues));
                    break;
                // Any other MergeType, including Null, throws before any list or _LastMergeType
                // changes.
                default:
                    throw new SqlBuilderException("SqlBuilder发生异常，指定的MergerType无效，这将导致最终生成的sql语句无效", "public void QueryMatch(string fieldLeft, string paraType, MatchType matchType, MergeType mergeType, params string[] fieldValues)");
            }
            //And/Or跟随前面的Where或Having
            _LastMergeType = mergeType == MergeType.And || mergeType == MergeType.Or ? _LastMergeType : mergeType;
        }
        /// <summary>
        /// Applies the same ordering rules as the overload above. Here QueryMatchInfo is built from
        /// a right-hand field name instead of values.
        /// </summary>
        internal void QueryMatch(string fieldLeft, string fieldRight, MatchType matchType, MergeType mergeType)
        {
            switch (mergeType)
            {
                case MergeType.Where:
                    if (_QueryMatchList.Count > 0)
                    {
                        throw new SqlBuilderException("SqlBuilder发生异常，在进行Where操作前已进行过Where操作，这将导致最终生成的sql语句无效", "public void QueryMatch(string fieldLeft, string fieldRight, string paraType, MatchType matchType, MergeType mergeType)");
                    }
                    _QueryMatchList.Add(new QueryMatchInfo(fieldLeft, fieldRight, matchType, mergeType));
                    break;
                case MergeType.And:
                    if (_LastMergeType == MergeType.Null)
                    {
                        throw new SqlBuilderException("SqlBuilder发生异常，在进行And操作前未进行Where或Having操作，这将导致最终生成的sql语句无效", "public void QueryMatch(string fieldLeft, string fieldRight, string paraType, MatchType matchType, MergeType mergeType)");
                    }
                    (_LastMergeType == MergeType.Having ? _HavingMatchList : _QueryMatchList).Add(new QueryMatchInfo(fieldLeft, fieldRight, matchType, mergeType));
                    break;
                case MergeType.Or:
                    if (_LastMergeType == MergeType.Null)
                    {
                        throw new SqlBuilderException("SqlBuilder发生异常，在进行And操作前未进行Where或Having操作，这将导致最终生成的sql语句无效", "public void QueryMatch(string fieldLeft, string fieldRight, string paraType, MatchType matchType, MergeType mergeType)");
                    }
                    (_LastMergeType == MergeType.Having ? _HavingMatchList : _QueryMatchList).Add(new QueryMatchInfo(fieldLeft, fieldRight, matchType, mergeType));
                    break;
                case MergeType.Having:
                    if (_HavingMatchList.Count > 0)
                    {
                        throw new SqlBuilderException("SqlBuilder发生异常，在进行Having操作前已进行过Having操作，这将导致最终生成的sql语句无效", "public void QueryMatch(string fieldLeft, string fieldRight, string paraType, MatchType matchType, MergeType mergeType)");
                    }
                    _HavingMatchList.Add(new QueryMatchInfo(fieldLeft, fieldRight, matchType, mergeType));
                    break;
                default:
                    throw new SqlBuilderException("SqlBuilder发生异常，指定的MergerType无效，这将导致最终生成的sql语句无效", "public void QueryMatch(string fieldLeft, string fieldRight, string paraType, MatchType matchType, MergeType mergeType)");
            }
            //And/Or跟随前面的Where或Having
            _LastMergeType = mergeType == MergeType.And || mergeType == MergeType.Or ? _LastMergeType : mergeType;
        }
        /// <summary>
        /// Applies the same checks to a prebuilt QueryMatchInfo, reading the merge kind from
        /// query.MergeType and storing the given object in the chosen list.
        /// </summary>
        internal void QueryMatch(QueryMatchInfo query)
        {
            switch (query.MergeType)
            {
                case MergeType.Where:
                    if (_QueryMatchList.Count > 0)
                    {
                        throw new SqlBuilderException("SqlBuilder发生异常，在进行Where操作前已进行过Where操作，这将导致最终生成的sql语句无效", "public void QueryMatch(string fieldLeft, string fieldRight, string paraType, MatchType matchType, MergeType mergeType)");
                    }
                    this._QueryMatchList.Add(query);
                    break;
                case MergeType.And:
                    if (_LastMergeType == MergeType.Null)
                    {
                        throw new SqlBuilderException("SqlBuilder发生异常，在进行And操作前未进行Where或Having操作，这将导致最终生成的sql语句无效", "public void QueryMatch(string fieldLeft, string fieldRight, string paraType, MatchType matchType, MergeType mergeType)");
                    }
                    (_LastMergeType == MergeType.Having ? _HavingMatchList : _QueryMatchList).Add(query);
                    break;
                case MergeType.Or:
                    if (_LastMergeType == MergeType.Null)
                    {
                        throw new SqlBuilderException("SqlBuilder发生异常，在进行And操作前未进行Where或Having操作，这将导致最终生成的sql语句无效", "public void QueryMatch(string fieldLeft, string fieldRight, string paraType, MatchType matchType, MergeType mergeType)");
                    }
                    (_LastMergeType == MergeType.Having ? _HavingMatchList : _QueryMatchList).Add(query);
                    break;
                case MergeType.Having:
                    if (_HavingMatchList.Count > 0)
                    {
                        throw new SqlBuilderException("SqlBuilder发生异常，在进行Having操作前已进行过Having操作，这将导致最终生成的sql语句无效", "public void QueryMatch(string fieldLeft, string fieldRight, string paraType, MatchType matchType, MergeType mergeType)");
                    }
                    this._HavingMatchList.Add(query);
                    break;
                default:
                    throw new SqlBuilderException("SqlBuilder发生异常，指定的MergerType无效，这将导致最终生成的sql语句无效", "public void QueryMatch(string fieldLeft, string fieldRight, string paraType, MatchType matchType, MergeType mergeType)");
            }
            //And/Or跟随前面的Where或Having
            _LastMergeType = query.MergeType == MergeType.And || query.MergeType == MergeType.Or ? _LastMergeType : query.MergeType;
        }
        #endregion

        #region 公共方法

        /// <summary>
        /// 获取sql文本
        /// </summary>
        /// <returns></returns>
        public string GetSql()
        {
            // Builds the script anew on every call, with nothing cached. Changes made to the
            // builder between calls therefore show up in the next result.
            return CreateSql();
        }
        /// <summary>
        /// 获取SqlCommand
        /// </summary>
        /// <returns></returns>
        public DbCommand GetSqlCommand()
        {
            // Wraps the same script text in a new SqlCommand with no connection or parameters
            // attached. The values travel inside the text as SET lines.
            return new SqlCommand(CreateSql());
        }
        /// <summary>
        /// 构造Sql语句
        /// </summary>
        /// <returns></returns>
        protected string CreateSql()
        {
            string retSql = "";
            // Starts the USING list. Each placeholder appends its name plus a comma and space, and
            // the trailing separator is removed at the end.
            string paraList = "EXECUTE prod USING ";
            string prepareParaList = "";
            // The four operation blocks are separate if statements on exact text. If none of them
            // matches, the empty retSql is returned.
            if (_QueryOperate == "SELECT")
            {
                // The body opens with a double quote that stays open until the closing quote is
                // appended near the end of this block. Value conditions put only placeholder names
                // into the body, never the values themselves.
                retSql = "PREPARE prod FROM \"" + Environment.NewLine +
                         _QueryOperate + " " + _QueryString +
                         " FROM " + _FromTableName + " AS " + _ShortFromTableName + " ";
                //添加连接表
                var index = 0;
                if (_JoinTableList.Count > 0)
                {
                    // index starts at 0 and is incremented before use, so aliases are t1, t2 and
                    // so on, following list position regardless of join type.
                    for (int i = 0; i < _JoinTableList.Count; i++)
                    {
                        index++;
                        var shortName = "t" + index;
                        var tempStr = _JoinTableList[i].TableName + " AS " + shortName;
                        // Unknown join types fall back to INNER JOIN, the same as the initial
                        // value.
                        string joinName = "INNER JOIN";
                        switch (_JoinTableList[i].JoinType)
                        {
                            case JoinType.InnerJoin:
                                joinName = "INNER JOIN";
                                break;
                            case JoinType.LeftJoin:
                                joinName = "LEFT JOIN";
                                break;
                            case JoinType.RightJoin:
                                joinName = "RIGHT JOIN";
                                break;
                            default:
                                joinName = "INNER JOIN";
                                break;
                        }
                        tempStr = joinName + " " + tempStr + " ";
                        //添加连接表的连接查询条件
                        for (int j = 0; j < _JoinTableList[i].JoinMatchList.Count; j++)
                        {
                            var joinMatch = _JoinTableList[i].JoinMatchList[j];
                            // Join conditions always compare a main-table column on the left with
                            // a column of this joined table on the right. The first condition
                            // opens with ON and later ones with AND.
                            var left = _ShortFromTableName + "." + joinMatch._FromTableField;
                            var right = shortName + "." + joinMatch._JoinTableField;
                            if (j == 0)
                            {
                                // The generic overload with isNeedTransform false uses right's
                                // text as it is. Only the left side passes through
                                // ConvertSysKeyword.
                                tempStr += "ON " + CreateQueryExpress<string>(left, right, joinMatch._MatchType) + " ";
                            }
                            else
                            {
                                tempStr += "AND " + CreateQueryExpress<string>(left, right, joinMatch._MatchType) + " ";
                            }
                        }
                        //添加连接表的筛选条件
                        for (int j = 0; j < _JoinTableList[i].QueryMatchList.Count; j++)
                        {
                            var queryMatch = _JoinTableList[i].QueryMatchList[j];
                            // Join filters extend the ON clause, each printed with its own
                            // MergeType name first. For example, an And entry renders as And, the
                            // field prefixed with t1, then the operator and placeholder.
                            if (queryMatch._MatchType != MatchType.In && queryMatch._MatchType != MatchType.NotIn)
                            {
                                var fieldLeft = shortName + "." + queryMatch._FieldLeft;
                                // The placeholder embeds the join alias and the filter position,
                                // e.g. ?p_t1_0 and ?p_t2_0. This keeps names from different joins,
                                // and from the WHERE ?p names, apart.
                                var fromParaName = "?p_" + shortName + "_" + j;
                                tempStr += queryMatch._MergeType + " " + CreateQueryParaExpress(fieldLeft, fromParaName, queryMatch._MatchType) + " ";
                                paraList += fromParaName + ", ";
                                prepareParaList += "SET " + fromParaName + " = " + queryMatch._FieldValue + "; ";
                            }
                            else if (queryMatch._FieldValueList.Length > 0)
                            {
                                // A non-empty IN or NOT IN list gets one placeholder per element.
                                // For example, three values in filter 0 of t1 give ?p_t1_IN_0_0,
                                // ?p_t1_IN_0_1 and ?p_t1_IN_0_2 inside the parentheses.
                                var fieldLeft = shortName + "." + queryMatch._FieldLeft;
                                var matchTypeStr = queryMatch._MatchType == MatchType.In ? "IN" : "NOT IN";
                                tempStr += queryMatch._MergeType + " " + fieldLeft + " " + matchTypeStr + " (";
                                for (int k = 0; k < queryMatch._FieldValueList.Length; k++)
                                {
                                    var fromParaName = "?p_" + shortName + "_" + matchTypeStr + "_" + j + "_" + k;
                                    tempStr += fromParaName + ", ";
                                    paraList += fromParaName + ", ";
                                    prepareParaList += "SET " + fromParaName + " = " + queryMatch._FieldValueList[k] + "; ";
                                }
                                // Drops the comma and space left after the last element before
                                // closing the parenthesis.
                                tempStr = tempStr.Remove(tempStr.Length - 2) + ") ";
                            }
                            else
                            {
                                //空列表：IN不匹配任何行，NOT IN匹配所有行
                                tempStr += queryMatch._MergeType + (queryMatch._MatchType == MatchType.In ? " 1 = 0 " : " 1 = 1 ");
                            }
                        }
                        // Each join starts on its own line of the body, after the FROM part.
                        retSql += Environment.NewLine + tempStr;
                    }
                }
                // Collects the WHERE part. Because each entry prints its MergeType name, the first
                // yields Where and later ones And or Or, so no separate WHERE keyword is added.
                var endStr = "";
                //添加Where匹配条件
                for (int i = 0; i < _QueryMatchList.Count; i++)
                {
                    var queryMatch = _QueryMatchList[i];
                    if (queryMatch._MatchType != MatchType.In && queryMatch._MatchType != MatchType.NotIn)
                    {
                        // Value condition on the main table. The field gets the main-table alias,
                        // and the placeholder is ?p plus the entry index, e.g. ?p0 for entry 0.
                        if (queryMatch._IsFieldMatchField == false)
                        {
                            var fieldLeft = _ShortFromTableName + "." + queryMatch._FieldLeft;
                            var fromParaName = "?p" + i;
                            endStr += queryMatch._MergeType + " " + CreateQueryParaExpress(fieldLeft, fromParaName, queryMatch._MatchType) + " ";
                            paraList += fromParaName + ", ";
                            prepareParaList += "SET " + fromParaName + " = " + queryMatch._FieldValue + "; ";
                        }
                        else
                        {
                            // Field-to-field conditions prefix both sides with the main-table
                            // alias and add no parameter. That entry's index is simply skipped in
                            // the ?p sequence, e.g. ?p0 followed by ?p2.
                            var fieldLeft = _ShortFromTableName + "." + queryMatch._FieldLeft;
                            var fieldRight = _ShortFromTableName + "." + queryMatch._FieldRight;
                            endStr += queryMatch._MergeType + " " + CreateQueryExpress(fieldLeft, fieldRight, queryMatch._MatchType) + " ";
                        }
                    }
                    else if (queryMatch._FieldValueList.Length > 0)
                    {
                        // Element k of entry i is named ?p_IN_i_k. For example, the first value of
                        // entry 2 is ?p_IN_2_0.
                        var fieldLeft = _ShortFromTableName + "." + queryMatch._FieldLeft;
                        var matchTypeStr = queryMatch._MatchType == MatchType.In ? "IN" : "NOT IN";
                        endStr += queryMatch._MergeType + " " + fieldLeft + " " + matchTypeStr + " (";
                        for (int k = 0; k < queryMatch._FieldValueList.Length; k++)
                        {
                            var fromParaName = "?p_" + matchTypeStr + "_" + i + "_" + k;
                            endStr += fromParaName + ", ";
                            paraList += fromParaName + ", ";
                            prepareParaList += "SET " + fromParaName + " = " + queryMatch._FieldValueList[k] + "; ";
                        }
                        endStr = endStr.Remove(endStr.Length - 2) + ") ";
                    }
                    else
                    {
                        //空列表：IN不匹配任何行，NOT IN匹配所有行
                        endStr += queryMatch._MergeType + (queryMatch._MatchType == MatchType.In ? " 1 = 0 " : " 1 = 1 ");
                    }
                }
                //将Where语句加入到最终Sql语句中
                if (!string.IsNullOrEmpty(endStr))
                {
                    // The WHERE text goes on its own line after any joins. It is left out entirely
                    // when there are no conditions.
                    retSql += Environment.NewLine + endStr;
                }
                // GROUP BY text sits between WHERE and HAVING, following SQL clause order.
                retSql += String.IsNullOrEmpty(_GroupByString) ? "" : Environment.NewLine + _GroupByString + " ";
                //添加Having匹配条件
                var havingStr = "";
                // Having conditions use field names as given, with no alias prefix. Their
                // placeholders are ?p_having plus the index, or ?p_having_IN_i_k for list
                // elements.
                for (int i = 0; i < _HavingMatchList.Count; i++)
                {
                    var queryMatch = _HavingMatchList[i];
                    if (queryMatch._MatchType != MatchType.In && queryMatch._MatchType != MatchType.NotIn)
                    {
                        if (queryMatch._IsFieldMatchField == false)
                        {
                            var fromParaName = "?p_having" + i;
                            havingStr += queryMatch._MergeType + " " + CreateQueryParaExpress(queryMatch._FieldLeft, fromParaName, queryMatch._MatchType) + " ";
                            paraList += fromParaName + ", ";
                            prepareParaList += "SET " + fromParaName + " = " + queryMatch._FieldValue + "; ";
                        }
                        else
                        {
                            havingStr += queryMatch._MergeType + " " + CreateQueryExpress(queryMatch._FieldLeft, queryMatch._FieldRight, queryMatch._MatchType) + " ";
                        }
                    }
                    else if (queryMatch._FieldValueList.Length > 0)
                    {
                        var matchTypeStr = queryMatch._MatchType == MatchType.In ? "IN" : "NOT IN";
                        havingStr += queryMatch._MergeType + " " + queryMatch._FieldLeft + " " + matchTypeStr + " (";
                        for (int k = 0; k < queryMatch._FieldValueList.Length; k++)
                        {
                            var fromParaName = "?p_having_" + matchTypeStr + "_" + i + "_" + k;
                            havingStr += fromParaName + ", ";
                            paraList += fromParaName + ", ";
                            prepareParaList += "SET " + fromParaName + " = " + queryMatch._FieldValueList[k] + "; ";
                        }
                        havingStr = havingStr.Remove(havingStr.Length - 2) + ") ";
                    }
                    else
                    {
                        // As in the WHERE loop, an empty list adds no placeholder and no SET line.
                        havingStr += queryMatch._MergeType + (queryMatch._MatchType == MatchType.In ? " 1 = 0 " : " 1 = 1 ");
                    }
                }
                // HAVING goes on its own line and is omitted when no having condition exists.
                retSql += String.IsNullOrEmpty(havingStr) ? "" : Environment.NewLine + havingStr;
                //添加排序
                retSql += String.IsNullOrEmpty(_OrderByString) ? "" : Environment.NewLine + _OrderByString + " ";
                //添加分页数
                if (_SkipNum > 0 && _TakeNum > 0)
                {
                    retSql += " LIMIT " + _SkipNum + ", " + _TakeNum + " ";
                }
                else if (_TakeNum > 0 && _SkipNum <= 0)
                {
                    retSql += " LIMIT " + _TakeNum + " ";
                }
                // Closes the quoted body and ends the PREPARE statement.
                retSql += "\";";
                //处理参数字符串问题
                if (paraList.EndsWith(", "))
                {
                    // Trims only when at least one name was added. With none, paraList keeps its
                    // opening text unchanged.
                    paraList = paraList.Remove(paraList.Length - 2);
                }
                // The final order is the PREPARE statement, all SET lines, EXECUTE with the names,
                // then DEALLOCATE, each on its own line.
                retSql = retSql + Environment.NewLine + prepareParaList + Environment.NewLine + paraList + Environment.NewLine + "DEALLOCATE PREPARE prod;";
            }
            // UPDATE uses the bare table name with no alias, so its WHERE fields are written
            // without a prefix.
            if (_QueryOperate == "UPDATE")
            {
                retSql = "PREPARE prod FROM \"" + Environment.NewLine +
                         _QueryOperate + " " + _FromTableName + " ";
                // Builds the SET clause. The first entry opens with SET, and later ones are
                // separated by commas.
                var setStr = "";
                for (int i = 0; i < _SetInfoList.Count;i++)
                {
                    if (String.IsNullOrEmpty(setStr))
                    {
                        setStr += "SET ";
                    }
                    else
                    {
                        setStr += ", ";
                    }
                    var temp = _SetInfoList[i];
                    var paraName = "?p_set" + i;
                    // Without _FieldName2 the column is assigned the parameter directly. With it,
                    // the value is combined with another column: an entry with field count, second
                    // field count and expression + renders count = count + ?p_set0.
                    if (String.IsNullOrEmpty(temp._FieldName2))
                    {
                        var fieldName = temp._FieldName;
                        setStr = setStr + fieldName + " = " + paraName;
                    }
                    else
                    {
                        var fieldName = temp._FieldName;
                        var fieldName2 = temp._FieldName2;
                        setStr = setStr + fieldName + " = " + fieldName2 + " " + temp._Expression + " " + paraName;
                    }
                    // Every assignment, plain or combined, consumes exactly one placeholder named
                    // ?p_set plus its index.
                    paraList += paraName + ", ";
                    prepareParaList += "SET " + paraName + " = " + temp._FieldValue + "; ";
                }
                if (!String.IsNullOrEmpty(setStr))
                {
                    retSql += Environment.NewLine + setStr;
                }

                // The WHERE loop matches the SELECT one, except that no alias is prefixed to
                // either side.
                var endStr = "";
                //添加Where匹配条件
                for (int i = 0; i < _QueryMatchList.Count; i++)
                {
                    var queryMatch = _QueryMatchList[i];
                    if (queryMatch._MatchType != MatchType.In && queryMatch._MatchType != MatchType.NotIn)
                    {
                        if (queryMatch._IsFieldMatchField == false)
                        {
                            var fieldLeft = queryMatch._FieldLeft;
                            // ?p indexes count from 0 for this statement and stay distinct from
                            // the ?p_set names used above.
                            var fromParaName = "?p" + i;
                            endStr += queryMatch._MergeType + " " + CreateQueryParaExpress(fieldLeft, fromParaName, queryMatch._MatchType) + " ";
                            paraList += fromParaName + ", ";
                            prepareParaList += "SET " + fromParaName + " = " + queryMatch._FieldValue + "; ";
                        }
                        else
                        {
                            var fieldLeft = queryMatch._FieldLeft;
                            var fieldRight = queryMatch._FieldRight;
                            endStr += queryMatch._MergeType + " " + CreateQueryExpress(fieldLeft, fieldRight, queryMatch._MatchType) + " ";
                        }
                    }
                    else if (queryMatch._FieldValueList.Length > 0)
                    {
                        var fieldLeft = queryMatch._FieldLeft;
                        var matchTypeStr = queryMatch._MatchType == MatchType.In ? "IN" : "NOT IN";
                        endStr += queryMatch._MergeType + " " + fieldLeft + " " + matchTypeStr + " (";
                        for (int k = 0; k < queryMatch._FieldValueList.Length; k++)
                        {
                            var fromParaName = "?p_" + matchTypeStr + "_" + i + "_" + k;
                            endStr += fromParaName + ", ";
                            paraList += fromParaName + ", ";
                            prepareParaList += "SET " + fromParaName + " = " + queryMatch._FieldValueList[k] + "; ";
                        }
                        endStr = endStr.Remove(endStr.Length - 2) + ") ";
                    }
                    else
                    {
                        //空列表：IN不匹配任何行，NOT IN匹配所有行
                        endStr += queryMatch._MergeType + (queryMatch._MatchType == MatchType.In ? " 1 = 0 " : " 1 = 1 ");
                    }
                }
                if (!String.IsNullOrEmpty(endStr))
                {
                    // The WHERE text follows the SET clause on a new line.
                    retSql += Environment.NewLine + endStr;
                }
                retSql += "\";";
                // When the flag is set, the identity query is placed after the end of the PREPARE
                // statement and before the SET lines.
                if (_IsWithIdentity)
                {
                    retSql = retSql + Environment.NewLine + " SELECT @@IDENTITY AS [IDENTITY]; ";
                }
                //处理参数字符串问题
                if (paraList.EndsWith(", "))
                {
                    paraList = paraList.Remove(paraList.Length - 2);
                }
                retSql = retSql + Environment.NewLine + prepareParaList + Environment.NewLine + paraList + Environment.NewLine + "DEALLOCATE PREPARE prod;";
            }
            if (_QueryOperate == "DELETE")
            {
                //暂时不支持连接表的方式进行关系删除
                retSql = "PREPARE prod FROM \"" + Environment.NewLine +
                         _QueryOperate + " FROM " + _FromTableName + " ";
                // WHERE rendering is identical to the UPDATE block. With no condition the
                // statement carries no WHERE and applies to every row of the table.
                var endStr = "";
                //添加Where匹配条件
                for (int i = 0; i < _QueryMatchList.Count; i++)
                {
                    var queryMatch = _QueryMatchList[i];
                    if (queryMatch._MatchType != MatchType.In && queryMatch._MatchType != MatchType.NotIn)
                    {
                        if (queryMatch._IsFieldMatchField == false)
                        {
                            var fieldLeft = queryMatch._FieldLeft;
                            var fromParaName = "?p" + i;
                            endStr += queryMatch._MergeType + " " + CreateQueryParaExpress(fieldLeft, fromParaName, queryMatch._MatchType) + " ";
                            paraList += fromParaName + ", ";
                            prepareParaList += "SET " + fromParaName + " = " + queryMatch._FieldValue + "; ";
                        }
                        else
                        {
                            var fieldLeft = queryMatch._FieldLeft;
                            var fieldRight = queryMatch._FieldRight;
                            endStr += queryMatch._MergeType + " " + CreateQueryExpress(fieldLeft, fieldRight, queryMatch._MatchType) + " ";
                        }
                    }
                    else if (queryMatch._FieldValueList.Length > 0)
                    {
                        var fieldLeft = queryMatch._FieldLeft;
                        var matchTypeStr = queryMatch._MatchType == MatchType.In ? "IN" : "NOT IN";
                        endStr += queryMatch._MergeType + " " + fieldLeft + " " + matchTypeStr + " (";
                        for (int k = 0; k < queryMatch._FieldValueList.Length; k++)
                        {
                            var fromParaName = "?p_" + matchTypeStr + "_" + i + "_" + k;
                            endStr += fromParaName + ", ";
                            paraList += fromParaName + ", ";
                            prepareParaList += "SET " + fromParaName + " = " + queryMatch._FieldValueList[k] + "; ";
                        }
                        endStr = endStr.Remove(endStr.Length - 2) + ") ";
                    }
                    else
                    {
                        //空列表：IN不匹配任何行，NOT IN匹配所有行
                        endStr += queryMatch._MergeType + (queryMatch._MatchType == MatchType.In ? " 1 = 0 " : " 1 = 1 ");
                    }
                }
                if (!String.IsNullOrEmpty(endStr))
                {
                    retSql += Environment.NewLine + endStr;
                }
                // Closes the body. DELETE emits no identity query even when _IsWithIdentity is
                // set.
                retSql += "\";";
                //处理参数字符串问题
                if (paraList.EndsWith(", "))
                {
                    paraList = paraList.Remove(paraList.Length - 2);
                }
                retSql = retSql + Environment.NewLine + prepareParaList + Environment.NewLine + paraList + Environment.NewLine + "DEALLOCATE PREPARE prod;";
            }
            if (_QueryOperate == "INSERT")
            {
                // INSERT writes the table name directly, followed by a column list and a VALUES
                // list built in parallel, so column i always pairs with ?p_insert_i.
                retSql = "PREPARE prod FROM \"" + Environment.NewLine +
                         _QueryOperate + " " + _FromTableName + " ";
                var fieldStr = "";
                var valueStr = "";
                for (int i = 0; i < _InsertInfoList.Count; i++)
                {
                    var temp = _InsertInfoList[i];
                    var fieldName = temp._FieldName;
                    var paraName = "?p_insert_" + i;
                    // The first entry opens both parentheses, and later ones add a comma to each.
                    if (String.IsNullOrEmpty(fieldStr))
                    {
                        fieldStr += "(";
                        valueStr += "(";
                    }
                    else
                    {
                        fieldStr += ", ";
                        valueStr += ", ";
                    }
                    fieldStr += fieldName;
                    valueStr += paraName;
                    paraList += paraName + ", ";
                    // Unlike the other branches, these SET lines end with a semicolon and no
                    // space, so they run together on one line.
                    prepareParaList += "SET " + paraName + " = " + temp._FieldValue + ";";
                }
                if (fieldStr.Length > 0)
                {
                    fieldStr += ")";
                }
                if (valueStr.Length > 0)
                {
                    valueStr += ")";
                }
                // With no insert entries neither list is written, leaving the body as INSERT plus
                // the table name.
                if (!String.IsNullOrEmpty(fieldStr))
                {
                    retSql += fieldStr + Environment.NewLine + " VALUES" + valueStr;
                }
                retSql += "\";";
                if (_IsWithIdentity)
                {
                    retSql = retSql + Environment.NewLine + " SELECT @@IDENTITY AS [IDENTITY]; ";
                }
                //处理参数字符串问题
                if (paraList.EndsWith(", "))
                {
                    paraList = paraList.Remove(paraList.Length - 2);
                }
                retSql = retSql + Environment.NewLine + prepareParaList + Environment.NewLine + paraList + Environment.NewLine + "DEALLOCATE PREPARE prod;";
            }
            // The result is empty when _QueryOperate matched none of the four operations.
            return retSql;
        }
        #endregion

        #region 静态方法

        /// <summary>
        /// Both TransformFieldValue overloads only delegate to SqlBuilderHelper. This one takes the
        /// type explicitly, for values known only as object.
        /// </summary>
        internal static string TransformFieldValue(Type t, object fieldValue)
        {
            return SqlBuilderHelper.TransformFieldValue(t, fieldValue);
        }
        internal static string TransformFieldValue<T>(T fieldValue)
        {
            return SqlBuilderHelper.TransformFieldValue<T>(fieldValue);
        }
        /// <summary>
        /// Builds field, operator, value. The value text is the transformed literal when
        /// isNeedTransform is true, otherwise its ToString, or empty for null. Only the field
        /// passes through ConvertSysKeyword.
        /// </summary>
        internal static string CreateQueryExpress<T>(string field, T fieldValue, MatchType matchType, bool isNeedTransform = false)
        {
            var fieldValueStr = isNeedTransform ? TransformFieldValue<T>(fieldValue) : fieldValue == null ? "" : fieldValue.ToString();
            field = DBTypeMapper.ConvertSysKeyword(field);
            // In and NotIn are not listed here and, like any other unlisted type, fall to the
            // default equals sign. CreateSql renders those lists itself before reaching this
            // method.
            switch (matchType)
            {
                case MatchType.Equal:
                    return field + " = " + fieldValueStr;
                case MatchType.GreaterThan:
                    return field + " > " + fieldValueStr;
                case MatchType.GreaterThanOrEqual:
                    return field + " >= " + fieldValueStr;
                case MatchType.LessThan:
                    return field + " < " + fieldValueStr;
                case MatchType.LessThanOrEqual:
                    return field + " <= " + fieldValueStr;
                case MatchType.NotEqual:
                    return field + " <> " + fieldValueStr;
                case MatchType.Like:
                    return field + " LIKE " + fieldValueStr;
                default:
                    return field + " = " + fieldValueStr;
            }
        }
        /// <summary>
        /// Field-to-field form used for join conditions and same-table comparisons. Both names pass
        /// through ConvertSysKeyword before being joined by the operator.
        /// </summary>
        internal static string CreateQueryExpress(string field, string field2, MatchType matchType)
        {
            field = DBTypeMapper.ConvertSysKeyword(field);
            field2 = DBTypeMapper.ConvertSysKeyword(field2);
            switch (matchType)
            {
                case MatchType.Equal:
                    return field + " = " + field2;
                case MatchType.GreaterThan:
                    return field + " > " + field2;
                case MatchType.GreaterThanOrEqual:
                    return field + " >= " + field2;
                case MatchType.LessThan:
                    return field + " < " + field2;
                case MatchType.LessThanOrEqual:
                    return field + " <= " + field2;
                case MatchType.NotEqual:
                    return field + " <> " + field2;
                case MatchType.Like:
                    return field + " LIKE " + field2;
                default:
                    return field + " = " + field2;
            }
        }
        /// <summary>
        /// Same operator mapping, but the right side is a placeholder name left untouched. For
        /// example, LessThan with ?p3 gives the converted field followed by &lt; ?p3.
        /// </summary>
        internal static string CreateQueryParaExpress(string field, string paraDefine, MatchType matchType)
        {
            field = DBTypeMapper.ConvertSysKeyword(field);
            switch (matchType)
            {
                case MatchType.Equal:
                    return field + " = " + paraDefine;
                case MatchType.GreaterThan:
                    return field + " > " + paraDefine;
                case MatchType.GreaterThanOrEqual:
                    return field + " >= " + paraDefine;
                case MatchType.LessThan:
                    return field + " < " + paraDefine;
                case MatchType.LessThanOrEqual:
                    return field + " <= " + paraDefine;
                case MatchType.NotEqual:
                    return field + " <> " + paraDefine;
                case MatchType.Like:
                    return field + " LIKE " + paraDefine;
                default:
                    return field + " = " + paraDefine;
            }
        }
        #endregion
    }
}
