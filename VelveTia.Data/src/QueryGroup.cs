namespace VelveTia.Data
{
    /// <summary>
    /// 查询条件组
    /// </summary>
    public class QueryGroup
    {
        /// <summary>
        /// 合并类型（And、Or时由SqlBuilder设置）
        /// </summary>
        public MergeType MergeType { get; set; }
    }
}
