/*
 * Runs a reflected method at a fixed period, but only while the current time lies within
 * [BeginTime, EndTime). Start creates a timer from DueTime and Period, and when DueTime is not
 * positive it waits until the next whole minute. Each tick goes through
 * TaskBase.ThreadTimerCallback, which calls CheckIsNeedDoTask before invoking the method. Stop
 * disposes the timer so that a later Start can create a new one.
 */
using System;
using System.Threading;

namespace VelveTia.Task.Task
{
    public class LoopTask : TaskBase, ITask
    {
        public LoopTask()
        {
        }

        /// <summary>
        /// period and dueTime are in milliseconds, the units that System.Threading.Timer takes.
        /// </summary>
        public LoopTask(String taskName, String patch, bool isRun, Int64 period
            , Int64 dueTime, DateTime beginTime, DateTime endTime, String className, String methodName)
        {
            this.TaskName = taskName;
            this.Patch = patch;
            this.IsRun = isRun;

            this.Period = period;
            this.DueTime = dueTime;
            this.BeginTime = beginTime;
            this.EndTime = endTime;

            this.ClassName = className;
            this.MethodName = methodName;

            CreateTaskAction();

            TaskGlobal.Log.Debug("LoopTask[" + TaskName + "] Init " + this.ToString());
        }

        public Int64 Period { get; set; }
        public Int64 DueTime { get; set; }
        public DateTime BeginTime { get; set; }
        public DateTime EndTime { get; set; }

        public void Start()
        {
            TaskGlobal.Log.Debug("LoopTask[" + TaskName + "] Start Begin [IsRun=" + IsRun + "]");
            lock (lockObj)
            {
                if (IsRun && SysTimer == null)
                {
                    // A non-positive DueTime becomes the wait until the next whole minute, e.g.
                    // 17,500 ms at 10:15:42.5. The computed value is stored in DueTime, so a later
                    // Start reuses it instead of recomputing it.
                    if (DueTime <= 0)
                    {
                        DueTime = (Int64)(DateTime.Parse(DateTime.Now.ToString("yyyy-MM-dd HH:mm")).AddMinutes(1) - DateTime.Now).TotalMilliseconds;
                    }
                    // A non-positive Period leaves no timer and returns from inside the lock,
                    // which skips the end log line.
                    if (Period <= 0)
                    {
                        TaskGlobal.Log.Warn("初始化LoopTask警告:该Task无法正常运行 [LoopTask.Start] [" + TaskName + "] [Period值无效=" + Period + "]");
                        return;
                    }
                    // The timer fires every Period ms whether or not the time window is open; the
                    // window is enforced per tick.
                    SysTimer = new Timer(new TimerCallback(ThreadTimerCallback),null, DueTime, Period);
                }
            }
            TaskGlobal.Log.Debug("Task[" + TaskName + "] Start End");
        }

        public void Stop()
        {
            TaskGlobal.Log.Debug("LoopTask[" + TaskName + "] Stop Begin");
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

        public override string ToString()
        {
            string strInfo = "[TaskName={0}" + "\t" +
            "IsRun={1}" + "\t" +
            "ClassName={2}" + "\t" +
            "MethodName={3}" + "\t" +
            "Patch={4}" + "\t" +
            "Period={5}" + "\t" +
            "DueTime={6}" + "\t" +
            "BeginTime={7}" + "\t" +
            "EndTime={8}" + "]";

            strInfo = string.Format(strInfo, TaskName, IsRun.ToString(), ClassName
                , MethodName, Patch, Period.ToString()
                , DueTime.ToString(), BeginTime.ToString(), EndTime.ToString());

            return strInfo;
        }

        /// <summary>
        /// BeginTime is inclusive and EndTime is exclusive; ticks outside the window return without
        /// running the method.
        /// </summary>
        protected override bool CheckIsNeedDoTask()
        {
            if (System.DateTime.Now >= BeginTime && System.DateTime.Now < EndTime)
            { return true; }
            return false;
        }
    }
}
