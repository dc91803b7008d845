namespace VelveTia.Logging.Counter
{
    /// <summary>
    /// 消息对象
    /// </summary>
    internal class CountInfo
    {
        internal CountInfo()
            : this("", 0)
        {
        }

        /// <summary>
        /// 消息对象的构造函数
        /// </summary>
        /// <param name="key"></param>
        /// <param name="count"></param>
        internal CountInfo(string key, int count)
        {
            this.Key = key;
            this.Count = count;
        }

        /// <summary>
        /// 统计的键，用于和别的统计数据对象区分
        /// </summary>
        internal string Key { get; set; }
        /// <summary>
        /// 需要统计的数据
        /// </summary>
        internal int Count { get; set; }
    }
}
