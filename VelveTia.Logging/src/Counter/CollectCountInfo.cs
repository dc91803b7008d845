using System;

namespace VelveTia.Logging.Counter
{
    /// <summary>
    /// 收集的统计数据对象
    /// </summary>
    internal class CollectCountInfo
    {
        internal CollectCountInfo()
            : this("", 0, DateTime.Now.AddMinutes(3))
        {
        }

        /// <summary>
        /// 统计数据对象的构造函数
        /// </summary>
        /// <param name="key"></param>
        /// <param name="count"></param>
        /// <param name="mustUpdateTime"></param>
        internal CollectCountInfo(string key, int count, DateTime mustUpdateTime)
        {
            this.Key = key;
            this.Count = count;
            this.MustUpdateTime = DateTime.Parse(mustUpdateTime.ToString("yyyy-MM-dd HH:mm:00"));
        }

        /// <summary>
        /// 统计的键，用于和别的统计数据对象区分
        /// </summary>
        internal string Key { get; set; }
        /// <summary>
        /// 需要统计的数据
        /// </summary>
        internal int Count { get; set; }
        /// <summary>
        /// 必须更新的时间，对应的处理线程一旦发生此时间节点，必须处理之。
        /// </summary>
        internal DateTime MustUpdateTime { get; set; }
    }
}
