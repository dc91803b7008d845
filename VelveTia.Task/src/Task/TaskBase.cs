/*
 * Shared machinery for scheduled tasks. It binds a method by reflection into a parameterless
 * delegate and runs it from a timer callback whenever the subclass's CheckIsNeedDoTask agrees. The
 * _IsRunning flag, set with Interlocked.Exchange, prevents overlapping runs: a tick that finds a
 * run in progress is skipped, not queued.
 */
using System;
using System.Threading;
using System.Reflection;

namespace VelveTia.Task.Task
{
    public abstract class TaskBase
    {
        protected internal object lockObj = new object();
        protected internal Timer SysTimer;

        /// <summary>
        /// 0 when idle and 1 while the task method executes; IsRunning exposes it as a bool.
        /// </summary>
        protected internal int _IsRunning = 0;

        protected delegate void TaskDoDelegate();

        protected abstract bool CheckIsNeedDoTask();

        protected TaskDoDelegate TaskDo { get; set; }

        public bool IsRunning
        {
            get
            {
                return Convert.ToBoolean(_IsRunning);
            }
        }
        public bool IsRun { get; set; }

        protected bool IsInitSuccess { get; set; }

        public string TaskName { get; set; }
        public string Patch { get; set; }
        public string ClassName { get; set; }
        public string MethodName { get; set; }

        /// <summary>
        /// 通过类名和方法名反射调用相应类的指定方法
        /// </summary>
        protected internal void CreateTaskAction()
        {
            try
            {
                // Type.GetType resolves a bare type name only in the calling assembly or mscorlib;
                // other types need an assembly-qualified ClassName.
                Type taskType = Type.GetType(ClassName);
                MethodInfo methodInfo = taskType.GetMethod(MethodName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod);
                // Binding without a target object requires a static, parameterless, void method.
                // If binding fails, the error is logged and TaskDo stays null.
                this.TaskDo = (TaskDoDelegate)Delegate.CreateDelegate(typeof(TaskDoDelegate), methodInfo);
            }
            catch (Exception ex)
            {
                TaskGlobal.Log.Error(ex, "Task CreateTaskAction 发生异常 " + this.ToString());
            }
        }

        protected internal void ThreadTimerCallback(Object sender)
        {
            try
            {
                if (IsRun && CheckIsNeedDoTask())
                {
                    // Exchange returns the previous value, so only the tick that changes the flag
                    // from 0 to 1 runs the method.
                    if (System.Threading.Interlocked.Exchange(ref _IsRunning, 1) == 0)
                    {
                        try
                        {
                            // Retries the reflection binding on each run until it succeeds.
                            if (TaskDo == null)
                            { CreateTaskAction(); }
                            TaskDo();
                        }
                        catch(Exception ex)
                        { TaskGlobal.Log.Error(ex, "Task ThreadTimerCallback 发生异常 " + this.ToString()); }
                        finally
                        {
                            // Resetting the flag in finally lets later ticks run even after the
                            // method throws.
                            System.Threading.Interlocked.Exchange(ref _IsRunning, 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TaskGlobal.Log.Error(ex, "Task 执行任务 发生异常 [" + ex.Message + "] " + this.ToString());
            }
        }
    }
}
