namespace VelveTia.Caching.Model
{
    /// <summary>
    /// 有序集合成员
    /// </summary>
    public class SortedSetMemberInfo
    {
        /// <summary>
        /// 成员
        /// </summary>
        public string Member { get; set; }

        /// <summary>
        /// 成员在有序集合里的排序值
        /// </summary>
        public double Score { get; set; }
    }
}
