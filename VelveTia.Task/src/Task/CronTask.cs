/*
 * Runs a reflected method on a cron-style schedule of six space-separated fields: second, minute,
 * hour, day, month and weekday. The constructor binds the method through the base
 * CreateTaskAction, then InitTimeExpress expands each field with ParseExpress into a list of
 * allowed values kept on the task. Start creates a timer aligned to the next whole second that
 * ticks every second. On each tick, the base ThreadTimerCallback asks CheckIsNeedDoTask whether
 * the current local time appears in all six lists. Stop disposes the timer so that a later Start
 * can create a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace VelveTia.Task.Task
{
    public class CronTask : TaskBase, ITask
    {
        public CronTask()
        {
        }

        public CronTask(String taskName, String patch, bool isRun, String timeExpress
            , String className, String methodName)
        {
            this.TaskName = taskName;
            this.Patch = patch;
            this.IsRun = isRun;

            this.ClassName = className;
            this.MethodName = methodName;

            CreateTaskAction();

            this.TimeExpress = timeExpress;
            // Records whether all six fields parsed; a bad expression is logged and reported here
            // as false instead of being thrown to the caller.
            this.IsInitSuccess = InitTimeExpress(timeExpress);

            TaskGlobal.Log.Debug("CronTask[" + this.TaskName + "] Init [" + IsInitSuccess + "] " + this.ToString());
        }

        /// <summary>
        /// 解析时间表达式
        /// </summary>
        /// <param name="timeExpress">时间表达式</param>
        /// <returns></returns>
        private bool InitTimeExpress(string timeExpress)
        {
            string[] arrayTimeExpress = timeExpress.Split(' ');
            if (arrayTimeExpress.Length != 6)
            {
                TaskGlobal.Log.Warn("CronTask [" + TaskName + "] InitTimeExpress Failed! TimeExpress's length is not 6! timeExpress=[" + timeExpress + "]");
                return false;
            }
            // Fields are parsed in order, so a failure in one leaves the lists for later fields
            // unassigned on a new instance.
            try
            {
                ParseExpress(arrayTimeExpress[0], ExpressType.Second);
                ParseExpress(arrayTimeExpress[1], ExpressType.Minute);
                ParseExpress(arrayTimeExpress[2], ExpressType.Hour);
                ParseExpress(arrayTimeExpress[3], ExpressType.Day);
                ParseExpress(arrayTimeExpress[4], ExpressType.Month);
                ParseExpress(arrayTimeExpress[5], ExpressType.WeekDay);
            }
            catch (Exception ex)
            {
                // Catches FormatException from int.Parse and the ApplicationException thrown for
                // out-of-range values, and turns them into a false result.
                TaskGlobal.Log.Error(ex, "初始化CronTask异常:解析条件表达式出现异常=" + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Expands one field into the integers it allows, stores them in the matching list
        /// property, and returns them.
        /// </summary>
        private List<int> ParseExpress(string express, ExpressType expressType)
        {
            // Second and Minute have no case below, so they keep this 0–59 range.
            var max = 59;
            var start = 0;

            switch (expressType)
            {
                case ExpressType.Hour:
                    max = 23;
                    start = 0;
                    break;
                case ExpressType.Day:
                    max = 31;
                    start = 1;
                    break;
                case ExpressType.Month:
                    max = 12;
                    start = 1;
                    break;
                case ExpressType.WeekDay:
                    // Weekday accepts 0–7; 7 is folded into 0 after parsing to match DayOfWeek,
                    // where Sunday is 0.
                    max = 7;
                    start = 0;
                    break;
            }

            var step = 1;
            if (express.Contains('/'))
            {
                step = int.Parse(express.Substring(express.IndexOf('/') + 1));
                express = express.Substring(0, express.IndexOf('/'));
            }

            var inputArray = new List<int>();
            if (express == "*")
            {
                for (var i = start; i <= max; i = i + step)
                {
                    if (!inputArray.Contains(i))
                    {
                        inputArray.Add(i);
                    }
                }
            }
            else
            {
                // Each comma-separated item is either a single number, which is parsed and added
                // directly, or a begin-end range.
                var splitArray = express.Split(',');
                for (var i = 0; i < splitArray.Length; i++)
                {
                    var s = splitArray[i];
                    if (s.Contains('-'))
                    {
                        // begin is the text before the first '-', and end is what is left after
                        // removing begin followed by '-'; "9-17" gives 9 and 17.
                        var begin = int.Parse(s.Substring(0, s.IndexOf('-')));
                        var end = int.Parse(s.Replace(begin + "-", ""));
                        // Both endpoints must lie inside [start, max]; the exception propagates to
                        // InitTimeExpress, which turns it into a false result.
                        if (end > max || end < start || begin < start || begin > max)
                            throw new ApplicationException(expressType.ToString() + "字段设置值超出规定范围[" + start + "-" + max + "] [" + this.TimeExpress + "]");
                        if (end >= begin)
                        {
                            for (var j = begin; j <= end; j = j + step)
                            {
                                if (!inputArray.Contains(j))
                                {
                                    inputArray.Add(j);
                                }
                            }
                        }
                        // A range with end below begin wraps past max; Hour "22-2" gives 22, 23,
                        // 0, 1, 2. The second loop restarts at start, so Hour "22-2/3" gives 22
                        // and then 0.
                        if (end < begin)
                        {
                            for (var j = begin; j <= max; j = j + step)
                            {
                                if (!inputArray.Contains(j))
                                {
                                    inputArray.Add(j);
                                }
                            }
                            for (var j = start; j <= end; j = j + step)
                            {
                                if (!inputArray.Contains(j))
                                {
                                    inputArray.Add(j);
                                }
                            }
                        }
                    }
                    else
                    {
                        inputArray.Add(int.Parse(splitArray[i]));
                    }
                }
            }

            // Each call replaces the field's list with a new one, so parsing a field again
            // overwrites its earlier values.
            switch (expressType)
            {
                case ExpressType.Second:
                    SecondList = new List<int>();
                    SecondList.AddRange(inputArray);
                    break;
                case ExpressType.Minute:
                    MinuteList = new List<int>();
                    MinuteList.AddRange(inputArray);
                    break;
                case ExpressType.Hour:
                    HourList = new List<int>();
                    HourList.AddRange(inputArray);
                    break;
                case ExpressType.Day:
                    DayList = new List<int>();
                    DayList.AddRange(inputArray);
                    break;
                case ExpressType.Month:
                    MonthList = new List<int>();
                    MonthList.AddRange(inputArray);
                    break;
                case ExpressType.WeekDay:
                    WeekDayList = new List<int>();
                    WeekDayList.AddRange(inputArray);
                    break;
            }

            // Folding 7 into 0 lets either spelling of Sunday match (int)DayOfWeek.Sunday, which
            // is 0, without adding 0 twice.
            if (expressType == ExpressType.WeekDay && WeekDayList.Contains(7))
            {
                WeekDayList.Remove(7);
                if (!WeekDayList.Contains(0))
                {
                    WeekDayList.Add(0);
                }
            }
            // The returned list still holds any 7 for the weekday field; InitTimeExpress ignores
            // the return value.
            return inputArray;
        }

        /// <summary>
        /// 时间表达式
        /// </summary>
        public String TimeExpress { get; set; }

        /// <summary>
        ///根据传入的时间解析的SecondList
        /// </summary>
        public List<int> SecondList { get; private set; }

        /// <summary>
        ///根据传入的时间解析的MinuteList
        /// </summary>
        public List<int> MinuteList { get; private set; }

        /// <summary>
        ///根据传入的时间解析的HourList
        /// </summary>
        public List<int> HourList { get; private set; }

        /// <summary>
        ///根据传入的时间解析的DayList
        /// </summary>
        public List<int> DayList { get; private set; }

        /// <summary>
        ///根据传入的时间解析的MonthList
        /// </summary>
        public List<int> MonthList { get; private set; }

        /// <summary>
        ///根据传入的时间解析的WeekDayList
        /// </summary>
        public List<int> WeekDayList { get; private set; }

        public void Start()
        {
            TaskGlobal.Log.Debug("CronTask[" + TaskName + "] Start Begin [IsRun=" + IsRun + "]");
            // Holding the lock and checking for a null SysTimer makes repeated Start calls create
            // at most one timer; when IsRun is false, no timer is made.
            lock (lockObj)
            {
                if (IsRun && SysTimer == null)
                {
                    DateTime now = DateTime.Now;
                    // Formatting and reparsing truncates now to whole seconds; adding one second
                    // and subtracting the current time gives the wait until the next tick, e.g.
                    // about 700 ms at 12:00:05.300.
                    long dueTime = (Int64)(DateTime.Parse(now.ToString("yyyy-MM-dd HH:mm:ss")).AddSeconds(1) - DateTime.Now).TotalMilliseconds;
                    // DateTime.Now is read again after truncation, so the difference can come out
                    // negative; the timer needs a non-negative due time.
                    if (dueTime < 0)
                    {
                        dueTime = 0;
                    }

                    // A 1000 ms period gives one CheckIsNeedDoTask call per second, which the
                    // single-value second field needs in order to match.
                    SysTimer = new Timer(new TimerCallback(ThreadTimerCallback), null, dueTime, 1000);
                }
            }
            TaskGlobal.Log.Debug("CronTask[" + TaskName + "] Start End");
        }

        public void Stop()
        {
            TaskGlobal.Log.Debug("LoopTask[" + TaskName + "] Stop Begin");
            // Uses the same lock as Start. It clears the running flag and drops the timer
            // reference, so the next Start builds a fresh timer.
            lock (lockObj)
            {
                System.Threading.Interlocked.Exchange(ref _IsRunning, 0);
                if (SysTimer != null)
                {
                    SysTimer.Dispose();
                    SysTimer = null;
                }
            }
            TaskGlobal.Log.Debug("LoopTask[" + TaskName + "] Stop End");
        }

        /// <summary>
        /// Used by the init and error log lines to identify the task.
        /// </summary>
        public override string ToString()
        {
            string strInfo = "[TaskName={0}" + "\t" +
            "IsRun={1}" + "\t" +
            "ClassName={2}" + "\t" +
            "MethodName={3}" + "\t" +
            "Patch={4}" + "\t" +
            "TimeExpress={5}" + "]";

            strInfo = string.Format(strInfo, TaskName, IsRun.ToString(), ClassName
                , MethodName, Patch, TimeExpress);

            return strInfo;
        }

        protected override bool CheckIsNeedDoTask()
        {
            // All six fields must match the current local time; the weekday is compared as
            // (int)DayOfWeek, with Sunday 0 through Saturday 6.
            if (SecondList.Contains(DateTime.Now.Second)
                && MinuteList.Contains(DateTime.Now.Minute)
                 && HourList.Contains(DateTime.Now.Hour)
                  && DayList.Contains(DateTime.Now.Day)
                   && MonthList.Contains(DateTime.Now.Month)
                    && WeekDayList.Contains((int)DateTime.Now.DayOfWeek))
            { return true; }

            return false;
        }
    }
}
