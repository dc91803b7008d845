/*
 * Names the six space-separated cron fields, listed in parse order.
 */
namespace VelveTia.Task
{
    /// <summary>
    /// 支持的时间表达式类型
    /// </summary>
    internal enum ExpressType
    {
        Second = 1,
        Minute = 2,
        Hour = 3,
        Day = 4,
        Month = 5,
        WeekDay = 6
    }
}
