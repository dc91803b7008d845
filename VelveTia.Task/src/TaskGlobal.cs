/*
 * Process-wide registry of tasks, with a shared logger and global configuration. Tasks enter and
 * leave the static TaskList through the internal add, remove and clear methods. StartAll starts
 * each listed task only when Global.IsRun is true, while StopAll stops every listed task
 * unconditionally. The file also declares five logging delegate types.
 */
using System;
using System.Collections.Generic;

using VelveTia.Task.Log;
using VelveTia.Task.Task;

namespace VelveTia.Task
{
    public class TaskGlobal
    {
        public static List<ITask> TaskList = new List<ITask>();

        public static VelveTia.Task.Config.GlobalConfig Global = new VelveTia.Task.Config.GlobalConfig();

        /// <summary>
        /// 初始化任务
        /// </summary>
        public static void InitTask()
        {
            VelveTia.Task.Config.ConfigManager.InitTaskList();
        }

        /// <summary>
        /// 加入任务
        /// </summary>
        /// <param name="task"></param>
        internal static void AddTask(ITask task)
        {
            Log.Debug("TaskGlobal.AddTask [" + task.TaskName + "] Begin");
            TaskList.Add(task);
            Log.Debug("TaskGlobal.AddTask [" + task.TaskName + "] End");
        }

        /// <summary>
        /// 移除任务
        /// </summary>
        /// <param name="taskName"></param>
        internal static void RemoveTask(string taskName)
        {
            Log.Debug("TaskGlobal.RemoveTask [" + taskName + "] Begin");
            // string.Compare with ignoreCase false is a case-sensitive culture comparison; every
            // task with that name is removed from the list, and none of them is stopped here.
            TaskList.RemoveAll(task => string.Compare(taskName, task.TaskName, false) == 0);
            Log.Debug("TaskGlobal.RemoveTask [" + taskName + "] End");
        }

        /// <summary>
        /// 清除所有任务
        /// </summary>
        internal static void ClearTask()
        {
            Log.Debug("TaskGlobal.ClearTask Begin");
            // Empties the list without calling Stop on the tasks it held.
            TaskList.Clear();
            Log.Debug("TaskGlobal.ClearTask End");
        }

        /// <summary>
        /// 启动所有任务
        /// </summary>
        public static void StartAll()
        {
            Log.Debug("TaskGlobal.StartAll Begin [TaskCount=" + TaskList.Count + "]");
            // With Global.IsRun false, no task is started, whatever each task's own IsRun flag
            // says.
            if (Global.IsRun)
            {
                foreach (ITask task in TaskList)
                {
                    task.Start();
                }
            }
            Log.Debug("TaskGlobal.StartAll End");
        }

        /// <summary>
        /// 终止所有任务
        /// </summary>
        public static void StopAll()
        {
            Log.Debug("TaskGlobal.StopAll Begin");
            // Stops every listed task regardless of Global.IsRun, so tasks that were never started
            // are also visited.
            foreach (ITask task in TaskList)
            {
                task.Stop();
            }
            Log.Debug("TaskGlobal.StopAll End");
        }

        /// <summary>
        /// Shared by config parsing and every task for debug, warning and error output.
        /// </summary>
        public static InnerLogger Log = new InnerLogger();
    }

    public delegate void DebugLogEventHandler(string info);
    public delegate void ErrorLogEventHandler(System.Exception ex, string info);
    public delegate void InfoLogEventHandler(string info);
    public delegate void TraceLogEventHandler(string info);
    public delegate void WarnLogEventHandler(string info);
}
