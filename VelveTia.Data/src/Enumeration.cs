namespace VelveTia.Data
{
    /// <summary>
    /// SQL连接类型
    /// </summary>
    internal enum JoinType
    {
        /// <summary>
        /// 默认(FROM,)
        /// </summary>
        Default = 0,
        /// <summary>
        /// 内部连接(INNER JOIN)
        /// </summary>
        InnerJoin = 1,
        /// <summary>
        /// 左外连接(LEFT JOIN)
        /// </summary>
        LeftJoin = 2,
        /// <summary>
        /// 右外连接(RIGHT JOIN)
        /// </summary>
        RightJoin = 3
    }
    /// <summary>
    /// 字段匹配类型
    /// </summary>
    public enum MatchType
    {
        /// <summary>
        /// 等于（=）
        /// </summary>
        Equal = 0,
        /// <summary>
        /// 小于（<）
        /// </summary>
        LessThan = 1,
        /// <summary>
        /// 小于等于（<=）
        /// </summary>
        LessThanOrEqual = 2,
        /// <summary>
        /// 大于（>）
        /// </summary>
        GreaterThan = 3,
        /// <summary>
        /// 大于等于（>=）
        /// </summary>
        GreaterThanOrEqual = 4,
        /// <summary>
        /// 不等于（!=）
        /// </summary>
        NotEqual = 5,
        /// <summary>
        /// 类似（like）
        /// </summary>
        Like = 6,
        /// <summary>
        /// IN（in）
        /// </summary>
        In = 7,
        /// <summary>
        /// NOT IN（not in）
        /// </summary>
        NotIn = 8
    }
    /// <summary>
    /// 连接SQL的合并类型
    /// </summary>
    public enum MergeType
    {
        /// <summary>
        /// 空
        /// </summary>
        Null = 0,
        /// <summary>
        /// Where连接
        /// </summary>
        Where = 1,
        /// <summary>
        /// Having连接
        /// </summary>
        Having = 2,
        /// <summary>
        /// And连接
        /// </summary>
        And = 3,
        /// <summary>
        /// Or连接
        /// </summary>
        Or = 4
    }
    /// <summary>
    /// 排序类型
    /// </summary>
    public enum SortType
    {
        /// <summary>
        /// 升序
        /// </summary>
        Asc = 0,
        /// <summary>
        /// 降序
        /// </summary>
        Desc = 1
    }
}
