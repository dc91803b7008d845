/*
 * Exercises the libraries end to end. It starts logging and prints the last line of
 * logs/example.log, runs the configured tasks for one second and reports how often Tick ran,
 * builds a runtime cache from inline XML, and prints a SQL string from the builder.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml;
using VelveTia.Caching;
using VelveTia.Caching.Config;
using VelveTia.Data;
using VelveTia.Logging;
using VelveTia.Task;

namespace VelveTia.Example
{
    /// <summary>
    /// 示例：按配置启动日志和任务
    /// </summary>
    public class Program
    {
        private static int tickCount;

        /// <summary>
        /// LoopTask调用的方法
        /// </summary>
        public static void Tick()
        {
            // Interlocked keeps increments made from other threads from being lost.
            Interlocked.Increment(ref tickCount);
        }

        public static void Main()
        {
            LoggerGlobal.GlobalInit();
            LoggerFactory.GetLogger("Example").Info("example started");
            string[] lines = File.ReadAllLines("logs/example.log");
            Console.WriteLine("logged: " + lines[lines.Length - 1]);

            TaskGlobal.InitTask();
            Thread.Sleep(1000);
            TaskGlobal.StopAll();
            Console.WriteLine("task Tick ran " + tickCount + " times");

            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<VelveTia.Caching><Caches><cache name=\"Local\" type=\"runtime\" /></Caches></VelveTia.Caching>");
            // Pool keys are lower-cased, so the node named Local is fetched as local.
            ICache cache = new XmlCachingConfig(doc.DocumentElement).CachePool["local"];
            cache.Set("greeting", "hello from the cache");
            Console.WriteLine("cached: " + cache.Get<string>("greeting"));

            Console.WriteLine("sql: " + VelveTia.Data.MSSql.SqlBuilder.From("Users").Where<int>("Age", MatchType.GreaterThan, 18).Take(10).GetSql());
        }
    }
}
