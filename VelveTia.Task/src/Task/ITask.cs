namespace VelveTia.Task.Task
{
    /// <summary>
    /// 抽象出来的任务
    /// </summary>
    public interface ITask
    {
        string TaskName
        {
            get;
            set;
        }

        /// <summary>
        /// 启动
        /// </summary>
        void Start();
        /// <summary>
        /// 终止
        /// </summary>
        void Stop();
    }
}
