/*
 * Runs the task scheduler end to end. Each test builds an XML task configuration and writes it
 * into a new program folder with Isolated.NewProgram. It then runs a delegate in that program's
 * domain, where TaskGlobal.InitTask reads the configuration and the timers call TaskMethods'
 * static methods by class and method name. Those methods count or record their calls in static
 * fields. The delegate hands a snapshot back through Isolated.Result, and the test asserts on it
 * outside. The zero results expected from a second run in the same test hold only if these static
 * fields start fresh in each program's domain.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using VelveTia.Task;
using VelveTia.Task.Task;
using Xunit;

namespace VelveTia.Tests.Task
{
    /// <summary>
    /// The static methods that the configured tasks call, and what they saw, in each program's domain.
    /// </summary>
    public static class TaskMethods
    {
        /// <summary>
        /// Counters are bumped with Interlocked because callbacks of different tasks may run on
        /// different threads at the same time.
        /// </summary>
        public static int Count, Due, Window, Off, Zero, Running, MaxRunning, Throws, Never;
        /// <summary>
        /// Stays -1 until DueTick first runs, so a task that never fires would fail the range check
        /// on it.
        /// </summary>
        public static long FirstDueMs = -1;
        /// <summary>
        /// Started when the class is first used; the loop-task test restarts it just before
        /// InitTask, so FirstDueMs counts from initialisation.
        /// </summary>
        public static Stopwatch Clock = Stopwatch.StartNew();
        public static List<int> EvenSeconds = new List<int>();
        public static List<string> Messages = new List<string>();

        public static void Tick() { Interlocked.Increment(ref Count); }
        /// <summary>
        /// Increment returns the new value, so only the call that takes Due from 0 to 1 stores the
        /// time; the second and later calls leave it alone.
        /// </summary>
        public static void DueTick() { if (Interlocked.Increment(ref Due) == 1) FirstDueMs = Clock.ElapsedMilliseconds; }
        public static void WindowTick() { Interlocked.Increment(ref Window); }
        public static void OffTick() { Interlocked.Increment(ref Off); }
        public static void ZeroTick() { Interlocked.Increment(ref Zero); }
        public static void NeverTick() { Interlocked.Increment(ref Never); }
        /// <summary>
        /// Keeps the wall-clock second of each run so the cron test can check that every one is
        /// even; the list is locked because List&lt;T&gt; is not safe for concurrent Add.
        /// </summary>
        public static void EvenTick() { lock (EvenSeconds) EvenSeconds.Add(DateTime.Now.Second); }
        /// <summary>
        /// Counts before throwing, so the test can see that the task kept being called after
        /// earlier failures.
        /// </summary>
        public static void Fail() { Interlocked.Increment(ref Throws); throw new InvalidOperationException("task failed"); }

        public static void Slow()
        {
            // now includes this call; MaxRunning keeps the highest number of Slow calls seen
            // running at once.
            int now = Interlocked.Increment(ref Running);
            MaxRunning = Math.Max(MaxRunning, now);
            // Sleeps far longer than the slow task's 20 ms period, so any overlapping start would
            // push MaxRunning above 1, which the loop-task test rejects.
            Thread.Sleep(250);
            Interlocked.Decrement(ref Running);
        }

        public static void Listen()
        {
            // Each handler prefixes the level, so the asserts can tell a Warn line from an Error
            // line; tests call Listen before InitTask so messages from initialisation are caught
            // too.
            TaskGlobal.Log.DebugLogEvent += info => { lock (Messages) Messages.Add("Debug " + info); };
            TaskGlobal.Log.WarnLogEvent += info => { lock (Messages) Messages.Add("Warn " + info); };
            TaskGlobal.Log.ErrorLogEvent += (ex, info) => { lock (Messages) Messages.Add("Error " + info + " " + ex.Message); };
        }

        public static string AllMessages()
        {
            // Joins a snapshot under the same lock the handlers take, so no message is added
            // mid-join.
            lock (Messages) return string.Join("\n", Messages);
        }
    }

    public class TaskTests
    {
        /// <summary>
        /// Assembly-qualified name ("type, assembly") that each task element carries so the
        /// scheduler can find TaskMethods.
        /// </summary>
        private const string Class = "VelveTia.Tests.Task.TaskMethods, VelveTia.Tests";

        private static string TaskConfig(string global, string tasks)
        {
            return "<VelveTia.Task><Global " + global + " />" + tasks + "</VelveTia.Task>";
        }

        private static string Loop(string name, string method, string attrs)
        {
            // attrs is appended raw, so each test picks IsRun, DueTime, Period, Patch and the time
            // window per task.
            return "<LoopTask TaskName=\"" + name + "\" ClassName=\"" + Class + "\" MethodName=\"" + method + "\" " + attrs + " />";
        }

        private static string Cron(string name, string method, string express)
        {
            // Patch is set to the task name, so the cron test can check that Patch is read back.
            return "<CronTask TaskName=\"" + name + "\" Patch=\"" + name + "\" IsRun=\"true\" ClassName=\"" + Class + "\" MethodName=\"" + method + "\" TimeExpress=\"" + express + "\" />";
        }

        [Theory]
        [InlineData("program.exe.config")]
        [InlineData("VelveTia.Task.config")]
        [InlineData("program.exe.VelveTia.Task")]
        public void InitTaskStartsTheConfiguredTaskFromEachConfigPlace(string file)
        {
            string config = TaskConfig("IsAutoRun=\"true\" IsRun=\"true\"",
                "<LoopTasks>" + Loop("tick", "Tick", "IsRun=\"true\" DueTime=\"10\" Period=\"50\"") + "</LoopTasks>");
            if (file == "program.exe.config")
            {
                // The application-config case also needs a configSections entry that names the
                // handler type, or the VelveTia.Task section could not be read from the config.
                config = "<configuration><configSections><section name=\"VelveTia.Task\" type=\"VelveTia.Task.Config.ConfigSectionHandler, VelveTia.Task\" /></configSections>" + config + "</configuration>";
            }

            object count = Isolated.Run(Isolated.NewProgram(file, config), () =>
            {
                TaskGlobal.InitTask();
                Thread.Sleep(500);
                TaskGlobal.StopAll();
                Isolated.Result(TaskMethods.Count);
            });

            // With a 10 ms due time and a 50 ms period, 500 ms should give several ticks; only
            // more than zero is required.
            Assert.True((int)count > 0);
        }

        [Fact]
        public void StartAllRunsOnlyWithGlobalIsRunAndStopAllStops()
        {
            // The same delegate runs under both configurations. It records the count after
            // InitTask alone, at StopAll, and 300 ms after stopping.
            CrossAppDomainDelegate run = () =>
            {
                TaskGlobal.InitTask();
                Thread.Sleep(300);
                int beforeStart = TaskMethods.Count;
                TaskGlobal.StartAll();
                Thread.Sleep(400);
                TaskGlobal.StopAll();
                int atStop = TaskMethods.Count;
                Thread.Sleep(300);
                Isolated.Result(new[] { beforeStart, atStop, TaskMethods.Count });
            };
            string tasks = "<LoopTasks>" + Loop("tick", "Tick", "IsRun=\"true\" DueTime=\"10\" Period=\"50\"") + "</LoopTasks>";

            int[] manual = (int[])Isolated.Run(Isolated.NewProgram("VelveTia.Task.config", TaskConfig("IsAutoRun=\"false\" IsRun=\"true\"", tasks)), run);
            int[] globalOff = (int[])Isolated.Run(Isolated.NewProgram("VelveTia.Task.config", TaskConfig("IsAutoRun=\"true\" IsRun=\"false\"", tasks)), run);

            // IsAutoRun false means InitTask starts nothing, StartAll does start the task, and the
            // count stays frozen after StopAll.
            Assert.Equal(0, manual[0]);
            Assert.True(manual[1] > 0);
            Assert.Equal(manual[1], manual[2]);
            // With the global IsRun false, neither InitTask nor StartAll runs the task.
            Assert.Equal(new[] { 0, 0, 0 }, globalOff);
        }

        [Fact]
        public void LoopTaskKeepsItsDueTimeWindowAndSingleRun()
        {
            // due waits 400 ms before its first run. later begins an hour from now and ended
            // stopped an hour ago, and both call WindowTick, so Window must stay 0. off is
            // switched off. zero has a zero period and an unparsable BeginTime, and both should be
            // logged.
            string tasks = "<LoopTasks>"
                + Loop("due", "DueTick", "IsRun=\"true\" DueTime=\"400\" Period=\"100\" Patch=\"p1\"")
                + Loop("later", "WindowTick", "IsRun=\"true\" DueTime=\"10\" Period=\"50\" BeginTime=\"" + DateTime.Now.AddHours(1).ToString("yyyy-MM-dd HH:mm:ss") + "\"")
                + Loop("ended", "WindowTick", "IsRun=\"true\" DueTime=\"10\" Period=\"50\" EndTime=\"" + DateTime.Now.AddHours(-1).ToString("yyyy-MM-dd HH:mm:ss") + "\"")
                + Loop("slow", "Slow", "IsRun=\"true\" DueTime=\"10\" Period=\"20\"")
                + Loop("off", "OffTick", "IsRun=\"false\" DueTime=\"10\" Period=\"50\"")
                + Loop("zero", "ZeroTick", "IsRun=\"true\" DueTime=\"10\" Period=\"0\" BeginTime=\"soon\"")
                + "</LoopTasks>";

            string[] seen = (string[])Isolated.Run(Isolated.NewProgram("VelveTia.Task.config", TaskConfig("IsAutoRun=\"true\" IsRun=\"true\"", tasks)), () =>
            {
                TaskMethods.Listen();
                TaskMethods.Clock.Restart();
                TaskGlobal.InitTask();
                Thread.Sleep(900);
                // After the fixed wait, polls for up to 5 s until due has run twice, so a slow
                // machine does not fail the count.
                SpinWait.SpinUntil(() => TaskMethods.Due >= 2, 5000);
                // The result is taken before StopAll. TaskList[0] is the first configured task,
                // due, which is why its Patch is p1.
                Isolated.Result(new[] { TaskMethods.FirstDueMs.ToString(), TaskMethods.Due.ToString(), TaskMethods.Window.ToString(), TaskMethods.MaxRunning.ToString(),
                    TaskMethods.Off.ToString(), TaskMethods.Zero.ToString(), TaskMethods.AllMessages(), ((LoopTask)TaskGlobal.TaskList[0]).Patch });
                TaskGlobal.StopAll();
            });

            // The lower bound of 350 ms leaves 50 ms of slack under due's 400 ms DueTime.
            Assert.InRange(long.Parse(seen[0]), 350, 5000);
            Assert.True(int.Parse(seen[1]) >= 2);
            Assert.Equal("0", seen[2]);
            Assert.Equal("1", seen[3]);
            Assert.Equal("0", seen[4]);
            Assert.Equal("0", seen[5]);
            Assert.Contains("BeginTime设定不是时间类型 - soon", seen[6]);
            Assert.Contains("[zero] [Period值无效=0]", seen[6]);
            Assert.Equal("p1", seen[7]);
        }

        [Fact]
        public void CronTaskRunsInTheSecondsItMatches()
        {
            string tasks = "<CronTasks>" + Cron("even", "EvenTick", "*/2 * * * * *") + Cron("wrap", "NeverTick", "* * 22-2 * * 5-7") + "</CronTasks>";

            object[] seen = (object[])Isolated.Run(Isolated.NewProgram("VelveTia.Task.config", TaskConfig("IsAutoRun=\"true\" IsRun=\"true\"", tasks)), () =>
            {
                TaskGlobal.InitTask();
                // A 4.2 s wait spans several second boundaries, so one to three even seconds are
                // accepted.
                Thread.Sleep(4200);
                TaskGlobal.StopAll();
                CronTask wrap = (CronTask)TaskGlobal.TaskList[1];
                Isolated.Result(new object[] { TaskMethods.EvenSeconds.ToArray(), wrap.HourList.ToArray(), wrap.WeekDayList.ToArray(), wrap.Patch });
            });

            int[] seconds = (int[])seen[0];
            Assert.InRange(seconds.Length, 1, 3);
            Assert.All(seconds, s => Assert.Equal(0, s % 2));
            // Example: hours 22-2 expand across midnight to 22,23,0,1,2, and weekdays 5-7 become
            // 5,6,0, so 7 is stored as 0.
            Assert.Equal(new[] { 22, 23, 0, 1, 2 }, (int[])seen[1]);
            Assert.Equal(new[] { 5, 6, 0 }, (int[])seen[2]);
            Assert.Equal("wrap", seen[3]);
        }

        [Fact]
        public void CronTaskWithABadExpressionRunsNothingAndSaysWhy()
        {
            // short has only five fields, and range asks for seconds up to 75, past 0-59; each
            // should log a warning and never call NeverTick.
            string tasks = "<CronTasks>" + Cron("short", "NeverTick", "* * * * *") + Cron("range", "NeverTick", "0-75 * * * * *") + "</CronTasks>";

            string[] seen = (string[])Isolated.Run(Isolated.NewProgram("VelveTia.Task.config", TaskConfig("IsAutoRun=\"true\" IsRun=\"true\"", tasks)), () =>
            {
                TaskMethods.Listen();
                TaskGlobal.InitTask();
                Thread.Sleep(1500);
                TaskGlobal.StopAll();
                Isolated.Result(new[] { TaskMethods.Never.ToString(), TaskMethods.AllMessages() });
            });

            Assert.Equal("0", seen[0]);
            Assert.Contains("Warn CronTask [short] InitTimeExpress Failed! TimeExpress's length is not 6!", seen[1]);
            Assert.Contains("Second字段设置值超出规定范围[0-59]", seen[1]);
        }

        [Fact]
        public void TaskExceptionsReachTheErrorHandlerAndTheTaskKeepsRunning()
        {
            string tasks = "<LoopTasks>" + Loop("fail", "Fail", "IsRun=\"true\" DueTime=\"10\" Period=\"50\"") + "</LoopTasks>";

            string[] seen = (string[])Isolated.Run(Isolated.NewProgram("VelveTia.Task.config", TaskConfig("IsAutoRun=\"true\" IsRun=\"true\"", tasks)), () =>
            {
                TaskMethods.Listen();
                TaskGlobal.InitTask();
                Thread.Sleep(400);
                TaskGlobal.StopAll();
                Isolated.Result(new[] { TaskMethods.Throws.ToString(), TaskMethods.AllMessages() });
            });

            // At least two throws in 400 ms shows the timer keeps calling the task after an
            // exception.
            Assert.True(int.Parse(seen[0]) >= 2);
            Assert.Contains("Error Task ThreadTimerCallback 发生异常 [TaskName=fail", seen[1]);
            Assert.Contains("task failed", seen[1]);
            Assert.Contains("Debug LoopTask[fail] Start Begin", seen[1]);
        }
    }
}
