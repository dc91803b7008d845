/*
 * Holds one filter comparison: either a column against string values or a column against another
 * column. It also holds the merge keyword (WHERE, HAVING, AND or OR), stored both as text and as
 * the enum.
 */
namespace VelveTia.Data
{
    internal class QueryMatchInfo
    {
        /// <summary>
        /// These public fields are read directly by other code in the assembly. Values are already
        /// strings, and the SQL type text is kept separately in _ParaType.
        /// </summary>
        public string _FieldLeft;
        public string _FieldRight;
        public string _FieldValue;
        public string _MergeType;
        public string _ParaType;
        public bool _IsFieldMatchField;
        public MatchType _MatchType;
        public string[] _FieldValueList;
        /// <summary>
        /// 合并类型
        /// </summary>
        public MergeType MergeType { get; set; }
        /// <summary>
        /// 初始化字段比较信息
        /// </summary>
        /// <param name="fieldLeft">左侧字段名</param>
        /// <param name="paraType">参数类型</param>
        /// <param name="matchType">匹配形式（等于、大于等）</param>
        /// <param name="mergeType">连接形式（and or）</param>
        /// <param name="fieldValues">字段值</param>
        public QueryMatchInfo(string fieldLeft, string paraType, MatchType matchType, MergeType mergeType, params string[] fieldValues)
        {
            _FieldLeft = fieldLeft;
            _FieldRight = "";
            _MergeType = GetMergeTypeString(mergeType);
            MergeType = mergeType;
            _ParaType = paraType;
            _MatchType = matchType;
            _IsFieldMatchField = false;
            // In and NotIn keep the whole value list and leave _FieldValue empty. Every other
            // match type keeps a single value and leaves the list empty, so exactly one of the two
            // is populated.
            if (matchType == MatchType.In || matchType == MatchType.NotIn)
            {
                _FieldValue = "";
                _FieldValueList = fieldValues;
            }
            else
            {
                // fieldValues needs at least one element here, or indexing throws
                // IndexOutOfRangeException. Values after the first are dropped; for example, Equal
                // with {"a","b"} stores just "a".
                _FieldValue = fieldValues[0];
                _FieldValueList = new string[0];
            }
            
        }
        /// <summary>
        /// 初始化字段比较信息
        /// </summary>
        /// <param name="fieldLeft">左侧字段</param>
        /// <param name="fieldRight">右侧字段</param>
        /// <param name="matchType">匹配形式（等于、大于等）</param>
        /// <param name="mergeType">连接形式（and or）</param>
        public QueryMatchInfo(string fieldLeft, string fieldRight, MatchType matchType, MergeType mergeType)
        {
            _FieldLeft = fieldLeft;
            _FieldRight = fieldRight;
            _FieldValue = "";
            _MergeType = GetMergeTypeString(mergeType);
            MergeType = mergeType;
            _ParaType = "";
            _MatchType = matchType;
            // Marks the column-to-column form. Value, parameter type and value list are all left
            // empty, so there is nothing to bind.
            _IsFieldMatchField = true;
            _FieldValueList = new string[0];
        }
        /// <summary>
        /// 获取连接关键字
        /// </summary>
        /// <param name="mergeType">连接类型</param>
        /// <returns>连接关键字</returns>
        public static string GetMergeTypeString(MergeType mergeType)
        {
            // Maps MergeType to its SQL keyword; for example, MergeType.Or gives "OR".
            // MergeType.Null, and any value outside the listed members, gives an empty string.
            switch (mergeType)
            {
                case MergeType.Where:
                    return "WHERE";
                case MergeType.Having:
                    return "HAVING";
                case MergeType.And:
                    return "AND";
                case MergeType.Or:
                    return "OR";
                default:
                    return "";
            }
        }
    }
}
