/*
 * Holds one join condition, which the SQL Server builder renders as main-alias field, operator and
 * join-alias field, writing ON before a join's first condition and AND before the rest.
 */
namespace VelveTia.Data
{
    /// <summary>
    /// 连接表的连接条件（ON）
    /// </summary>
    internal class JoinMatchInfo
    {
        public string _FromTableField;
        public string _JoinTableField;
        public MatchType _MatchType;
        /// <summary>
        /// 初始化连接条件
        /// </summary>
        /// <param name="fromTableField">主表字段</param>
        /// <param name="joinTableField">连接表字段</param>
        /// <param name="matchType">匹配形式（等于、大于等）</param>
        public JoinMatchInfo(string fromTableField, string joinTableField, MatchType matchType)
        {
            _FromTableField = fromTableField;
            _JoinTableField = joinTableField;
            _MatchType = matchType;
        }
    }
}
