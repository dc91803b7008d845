namespace VelveTia.Logging.Target
{
    /// <summary>
    /// 日志目标接口
    /// </summary>
    public interface ITarget
    {
        /// <summary>
        /// 是否被记录，默认为true
        /// </summary>
        bool IsLog { get; }

        /// <summary>
        /// 是否被异步写入，默认为false
        /// </summary>
        bool IsAsyn { get; }

        /// <summary>
        /// 目标名称
        /// </summary>
        string Name { get; }

        /// <summary>
        /// 目标类型（EventLog；File；EMail）
        /// </summary>
        string TargetType { get; }

        /// <summary>
        /// 达到多少G记录错误日志配置，默认为0不开启;
        /// </summary>
        int LimitLogSize { get; }

        /// <summary>
        /// 达到多少条则记录错误日志配置，默认为0不开启;
        /// </summary>
        int LimitLogCount { get; }

        /// <summary>
        /// 达到多少时间TIck则记录错误日志配置，默认为0不开启;
        /// </summary>
        int LimitLogTimeTick { get; }

        /// <summary>
        /// 写入
        /// </summary>
        /// <param name="logValue">写入的值</param>
        /// <param name="layout">布局</param>
        void WriteTo(string logValue, string layout);

        /// <summary>
        /// 如果写的速度跟不上队列，则强行写入缓存到日志
        /// </summary>
        void StrongWriteCache();
    }
}
