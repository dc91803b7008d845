/*
 * Holds the global switches; TaskGlobal.StartAll checks IsRun before starting any registered task.
 */
namespace VelveTia.Task.Config
{
    public class GlobalConfig
    {
        public GlobalConfig()
        {
        }

        public GlobalConfig(bool isAutoRun, bool isRun)
        {
            IsAutoRun = isAutoRun;
            IsRun = isRun;
        }

        public bool IsAutoRun { get; set; }
        public bool IsRun { get; set; }
    }
}
