/*
 * Tests the logging library's targets, limits, async queues, reload, counters, queues and helpers.
 * Most tests build config XML with Config and File, then write it into a fresh program folder with
 * Program, which swaps $DIR for that folder. Logging code then runs inside that program through
 * Isolated.Run. Values reach the program as data keys read with Isolated.Data and come back
 * through Isolated.Result as Run's return value. Assertions run after Run returns, so they also
 * see what the stop at unload wrote; Read turns a missing file into "", so "nothing written" is an
 * empty string either way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using VelveTia.Logging;
using VelveTia.Logging.Counter;
using VelveTia.Logging.Entity;
using VelveTia.Logging.Queue;
using VelveTia.Logging.Tool;
using Xunit;

namespace VelveTia.Tests.Logging
{
    /// <summary>
    /// Logged as a plain object in LoggersWriteOnlyToTheTargetsOfTheirLevelsWithTheirLayouts; its
    /// properties are expected in the text as "X: [3]" and "Label: [p]".
    /// </summary>
    public class Point
    {
        public int X { get; set; }
        public string Label { get; set; }
    }

    /// <summary>
    /// Each test starts the logger afresh in a program of its own (see Isolated); unloading that
    /// program runs LoggerGlobal.GlobalStop as a program's exit does.
    /// </summary>
    public class LoggingJobTests
    {
        /// <summary>
        /// Global sets InnerLogPath to the program folder, so the library's own log,
        /// VelveTia.Logging.log, lands there, and it turns AutoReload off. global is pasted after
        /// those as raw attributes, and extra goes after Loggers for Variable, Counters or Queues
        /// nodes.
        /// </summary>
        public static string Config(string global, string targets, string loggers, string extra = "")
        {
            return "<VelveTia.Logging><Global InnerLogPath=\"$DIR\" AutoReload=\"false\" " + global + " /><Targets>" + targets + "</Targets><Loggers>" + loggers + "</Loggers>" + extra + "</VelveTia.Logging>";
        }

        /// <summary>
        /// A file target writing $DIR/name.log in UTF-8; attrs adds raw attributes such as a
        /// layout, islog or a limit.
        /// </summary>
        public static string File(string name, string attrs = "")
        {
            return "<target name=\"" + name + "\" type=\"file\" filename=\"$DIR/" + name + ".log\" encode=\"utf-8\" " + attrs + " />";
        }

        public static string Program(string file, string config)
        {
            // $DIR is replaced only here, so text written into the config later must carry the
            // real folder itself, as the AutoReload test does.
            string dir = Isolated.NewProgram();
            System.IO.File.WriteAllText(Path.Combine(dir, file), config.Replace("$DIR", dir));
            return dir;
        }

        public static string Read(string dir, string name)
        {
            string path = Path.Combine(dir, name);
            return System.IO.File.Exists(path) ? System.IO.File.ReadAllText(path) : "";
        }

        /// <summary>What most programs here do: start, log one line with App, log the given text with App.</summary>
        private static void StartAndInfo()
        {
            LoggerGlobal.GlobalInit();
            // The text comes from the "text" key passed to Isolated.Run.
            LoggerFactory.GetLogger("App").Info(Isolated.Data<string>("text"));
        }

        [Theory]
        [InlineData("program.exe.config")]
        [InlineData("VelveTia.Logging.config")]
        [InlineData("program.exe.VelveTia.Logging")]
        [InlineData("env")]
        public void GlobalInitFindsItsConfigInEachPlaceAndRefusesASecondInit(string place)
        {
            string config = Config("", File("a"), "<Logger name=\"App\"><Level level=\"Info\" targets=\"a\" /></Logger>");
            // The app config form needs the section registered under configSections before the
            // library's node.
            if (place == "program.exe.config")
            {
                config = "<configuration><configSections><section name=\"VelveTia.Logging\" type=\"VelveTia.Logging.Config.ConfigSectionHandler, VelveTia.Logging\" /></configSections>" + config + "</configuration>";
            }
            // In the env case the config sits under a name the library is not expected to look
            // for, so only the environment variable can lead to it.
            string dir = Program(place == "env" ? "elsewhere.xml" : place, config);
            // Set to null for the other places so a value left from the env case cannot redirect
            // them.
            Environment.SetEnvironmentVariable("VELVETIA_LOG_GLOBAL_CONFIG_FILE", place == "env" ? Path.Combine(dir, "elsewhere.xml") : null);
            try
            {
                // The second GlobalInit comes after logging; its refusal is checked in the inner
                // log below, and the first config must still have worked.
                Isolated.Run(dir, () => { StartAndInfo(); LoggerGlobal.GlobalInit(); }, "text", "found " + place);
            }
            finally
            {
                // Cleared even when Run throws, so later tests do not pick up this test's file.
                Environment.SetEnvironmentVariable("VELVETIA_LOG_GLOBAL_CONFIG_FILE", null);
            }

            Assert.Contains("found " + place, Read(dir, "a.log"));
            Assert.Contains("VelveTia.Logging已执行GlobalInit，不允许重复初始化", Read(dir, "VelveTia.Logging.log"));
        }

        [Fact]
        public void LoggersWriteOnlyToTheTargetsOfTheirLevelsWithTheirLayouts()
        {
            // A target's layout wins over its level's, and a level's over its logger's. So "info"
            // shows level:i1 for Info but logger:w1 for Warn, while "own" shows own: for both of
            // its levels.
            string dir = Program("VelveTia.Logging.config", Config("",
                File("info") + File("warn") + File("own", "layout=\"own:{message}\"") + File("off", "islog=\"false\"") + File("all"),
                "<Logger name=\"App\" Layout=\"logger:{message}:{who}\">"
                + "<Level level=\"Info\" targets=\"info,own,off\" Layout=\"level:{message}|{shortdate}\" />"
                + "<Level level=\"Warn\" targets=\"warn,info\" /><Level level=\"Error\" targets=\"warn\" IsLog=\"false\" /></Logger>"
                + "<Logger name=\"Quiet\" IsLog=\"false\"><Level level=\"Info\" targets=\"info\" /></Logger>"
                + "<Logger name=\"Every\"><Level level=\"All\" targets=\"all,own\" /></Logger>",
                "<Variable><var name=\"who\" value=\"me\" /></Variable>"));

            Isolated.Run(dir, () =>
            {
                LoggerGlobal.GlobalInit();
                Logger app = LoggerFactory.GetLogger("App");
                app.Info("i1");
                app.InfoFormat("i{0}", "2");
                app.Warn(LogConvert.ParseSimpleEx(new InvalidOperationException("boom")), "w1");
                // Each of these four calls must write nothing: Debug has no level in App, Error's
                // level is off, Quiet is off, and Nobody has no logger node.
                app.Debug("not configured");
                app.Error("level off");
                LoggerFactory.GetLogger("Quiet").Info("logger off");
                LoggerFactory.GetLogger("Nobody").Info("no logger");

                Logger every = LoggerFactory.GetLogger("Every");
                // Level All catches every level. Trace and Debug with a Point log its properties,
                // and the overload Debug(obj, "d{0}", "3") gives d3.
                every.Trace("t1"); every.TraceFormat("t{0}", "2"); every.Trace(new Point { X = 3, Label = "p" }, "t3");
                every.Debug("d1"); every.DebugFormat("d{0}", "2"); every.Debug(new Point { X = 4 }, "d{0}", "3");
                every.Info(new Point { X = 5 }); every.WarnFormat("w{0}", "1");
                every.Error("e1"); every.ErrorFormat("e{0}", "2"); every.Fatal("f1"); every.FatalFormat("f{0}", "2");
            });

            // shortdate is expected as yyyy-MM-dd.
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            Assert.Contains("level:i1|" + today, Read(dir, "info.log"));
            Assert.Contains("level:i2|" + today, Read(dir, "info.log"));
            Assert.Contains("logger:w1", Read(dir, "info.log"));
            Assert.Contains("own:i1", Read(dir, "own.log"));
            Assert.Contains("own:t1", Read(dir, "own.log"));
            Assert.Equal("", Read(dir, "off.log"));
            string warn = Read(dir, "warn.log");
            // For a Warn with an entity, {message} expands to the text, then a new line of the
            // entity's fields starting at GUID, so ":me" from {who} can only follow them.
            Assert.StartsWith("logger:w1" + Environment.NewLine + "GUID:[", warn);
            Assert.Contains("ExceptionMessage:[boom]", warn);
            Assert.Contains(":me", warn);
            string all = Read(dir, "info.log") + Read(dir, "warn.log") + Read(dir, "own.log");
            Assert.DoesNotContain("not configured", all);
            Assert.DoesNotContain("level off", all);
            Assert.DoesNotContain("logger off", all);
            Assert.DoesNotContain("no logger", all);
            string everyText = Read(dir, "all.log");
            // all.log collects every call made on Every, including the Point properties.
            foreach (string text in new[] { "t1", "t2", "t3", "X: [3]", "Label: [p]", "d1", "d2", "d3", "X: [5]", "w1", "e1", "e2", "f1", "f2" })
            {
                Assert.Contains(text, everyText);
            }
        }

        [Fact]
        public void GlobalIsLogFalseWritesNothing()
        {
            // IsLog="false" on Global turns off every logger.
            string dir = Program("VelveTia.Logging.config", Config("IsLog=\"false\"", File("a"), "<Logger name=\"App\"><Level level=\"Info\" targets=\"a\" /></Logger>"));

            Isolated.Run(dir, StartAndInfo, "text", "hidden");

            Assert.Equal("", Read(dir, "a.log"));
            // without a Global node: IsLog is on
            dir = Program("VelveTia.Logging.config", "<VelveTia.Logging><Targets>" + File("a") + "</Targets><Loggers><Logger name=\"App\"><Level level=\"Info\" targets=\"a\" /></Logger></Loggers></VelveTia.Logging>");
            Isolated.Run(dir, StartAndInfo, "text", "shown");
            Assert.Contains("shown", Read(dir, "a.log"));
        }

        [Fact]
        public void FileTargetNamesItsFileByLayoutAndUsesItsEncoding()
        {
            // {shortdate} in the file name makes a dated subfolder, which must exist for the read
            // below.
            string dir = Program("VelveTia.Logging.config", Config("",
                "<target name=\"day\" type=\"file\" filename=\"$DIR/{shortdate}/day.log\" encode=\"gb2312\" />",
                "<Logger name=\"App\"><Level level=\"Info\" targets=\"day\" /></Logger>"));

            Isolated.Run(dir, StartAndInfo, "text", "日志内容");

            byte[] bytes = System.IO.File.ReadAllBytes(Path.Combine(dir, DateTime.Now.ToString("yyyy-MM-dd"), "day.log"));
            // Exact byte equality: the text in gb2312, one newline, and no byte order mark or
            // other bytes.
            Assert.Equal(Encoding.GetEncoding("gb2312").GetBytes("日志内容" + Environment.NewLine), bytes);
        }

        [Fact]
        public void FileTargetStartsANewFileWhenItsNameChangesAndWritesABareNameBesideTheProgram()
        {
            // roll's name changes with the second and it holds entries in twos; bare has no
            // filename at all.
            string dir = Program("VelveTia.Logging.config", Config("",
                "<target name=\"roll\" type=\"file\" filename=\"$DIR/roll-{second}.log\" LimitLogCount=\"2\" /><target name=\"bare\" type=\"file\" />",
                "<Logger name=\"App\"><Level level=\"Info\" targets=\"roll,bare\" /></Logger>"));

            Isolated.Run(dir, () =>
            {
                string current = Directory.GetCurrentDirectory();
                // The current directory is process-wide, so it is pointed at the program folder
                // for the bare target and restored afterwards.
                Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
                LoggerGlobal.GlobalInit();
                Logger app = LoggerFactory.GetLogger("App");
                app.Info("e1");
                app.Info("e2");
                app.Info("e3");
                // The sleep moves {second} on, so e4 must go to a file of another name.
                Thread.Sleep(1100);
                app.Info("e4");
                Directory.SetCurrentDirectory(current);
            });

            string[] files = Directory.GetFiles(dir, "roll-*.log");
            Assert.Equal(2, files.Length);
            // However e3 and e4 split between the two files, the contents sorted and joined must
            // give e1 to e4 in order, with nothing lost or doubled.
            Assert.Equal("e1e2e3e4", string.Concat(files.Select(System.IO.File.ReadAllText).OrderBy(text => text)).Replace(Environment.NewLine, ""));
            // A target without a filename writes FileLog.txt in the program folder; only e4 is
            // checked there.
            Assert.Contains("e4", Read(dir, "FileLog.txt"));
        }

        [Fact]
        public void TraceTargetReachesTheTraceListeners()
        {
            string dir = Program("VelveTia.Logging.config", Config("",
                "<target name=\"tr\" type=\"trace\" layout=\"trace:{message}\" />", "<Logger name=\"App\"><Level level=\"Info\" targets=\"tr\" /></Logger>"));

            object seen = Isolated.Run(dir, () =>
            {
                StringWriter writer = new StringWriter();
                // The listener is added inside the isolated program, so it sees that program's
                // Trace output; Result sends the captured text back as Run's value.
                System.Diagnostics.Trace.Listeners.Add(new System.Diagnostics.TextWriterTraceListener(writer));
                StartAndInfo();
                Isolated.Result(writer.ToString());
            }, "text", "to trace");

            // Exactly one line: the trace layout applied once.
            Assert.Equal("trace:to trace" + Environment.NewLine, seen);
        }

        private static UdpClient NewUdp()
        {
            // Port 0 lets the system pick a free port; the five-second timeout makes Receive throw
            // instead of hanging when nothing arrives.
            UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            udp.Client.ReceiveTimeout = 5000;
            return udp;
        }

        private static string Receive(UdpClient udp)
        {
            IPEndPoint from = null;
            // Decoded as UTF-8 to match the targets' bodyencoding; the sender's endpoint is
            // ignored.
            return Encoding.UTF8.GetString(udp.Receive(ref from));
        }

        [Fact]
        public void UdpTargetSendsToTheConfiguredSocketAndSendsWhatItHoldsAtStop()
        {
            using (UdpClient udp = NewUdp())
            {
                int port = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
                // Both targets send to this socket. "held" has a limit of 10 and gets one Warn, so
                // it only sends at stop, after "now".
                string dir = Program("VelveTia.Logging.config", Config("",
                    "<target name=\"now\" type=\"udp\" remoteip=\"127.0.0.1\" remoteport=\"" + port + "\" bodyencoding=\"utf-8\" layout=\"udp:{message}\" />"
                    + "<target name=\"held\" type=\"udp\" remoteip=\"127.0.0.1\" remoteport=\"" + port + "\" bodyencoding=\"utf-8\" LimitLogCount=\"10\" />",
                    "<Logger name=\"App\"><Level level=\"Info\" targets=\"now\" /><Level level=\"Warn\" targets=\"held\" /></Logger>"));

                Isolated.Run(dir, () =>
                {
                    StartAndInfo();
                    LoggerFactory.GetLogger("App").Warn("held until stop");
                }, "text", "sent now");

                Assert.Equal("udp:sent now", Receive(udp));
                // held has no layout attribute, so only the start of its text is fixed.
                Assert.StartsWith("held until stop", Receive(udp));
            }
        }

        [Fact]
        public void HttpTargetPostsTheUrlEncodedTextAndWhatItHoldsAtStop()
        {
            int port;
            using (UdpClient probe = NewUdp())
            {
                // Borrows a free port number from a UDP bind that is closed again before the HTTP
                // listener takes that number.
                port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            }
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/log/");
            listener.Start();
            List<string> bodies = new List<string>();
            // Records "METHOD body" for each request until Close on the listener makes GetContext
            // throw, which ends the thread quietly. bodies is locked because it is shared with the
            // test thread.
            Thread server = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = listener.GetContext();
                        using (StreamReader reader = new StreamReader(context.Request.InputStream))
                        {
                            lock (bodies) bodies.Add(context.Request.HttpMethod + " " + reader.ReadToEnd());
                        }
                        context.Response.Close();
                    }
                }
                catch (Exception) { }
            });
            server.Start();
            try
            {
                string dir = Program("VelveTia.Logging.config", Config("",
                    "<target name=\"web\" type=\"http\" httpurl=\"http://127.0.0.1:" + port + "/log/\" httppara=\"msg\" encode=\"utf-8\" />"
                    + "<target name=\"held\" type=\"http\" httpurl=\"http://127.0.0.1:" + port + "/log/\" encode=\"utf-8\" LimitLogCount=\"10\" />",
                    "<Logger name=\"App\"><Level level=\"Info\" targets=\"web\" /><Level level=\"Warn\" targets=\"held\" /></Logger>"));

                Isolated.Run(dir, () =>
                {
                    StartAndInfo();
                    LoggerFactory.GetLogger("App").Warn("kept");
                }, "text", "a & b=日");
                // Gives the server thread time to record the post sent at stop before the listener
                // is closed.
                Thread.Sleep(200);
            }
            finally
            {
                listener.Close();
            }

            // httppara names the form field. "held" has none, so its body goes out as log=, and
            // its default-layout text ends in a newline; both are URL-encoded as UTF-8.
            Assert.Equal("POST msg=" + HttpUtility.UrlEncode("a & b=日", Encoding.UTF8), bodies[0]);
            Assert.Equal("POST log=" + HttpUtility.UrlEncode("kept" + Environment.NewLine, Encoding.UTF8), bodies[1]);
        }

        [Fact]
        public void LimitsHoldEntriesUntilReachedThenWriteThemTogether()
        {
            // count holds until 3 entries, size until 12 bytes, tick until 1 second has passed,
            // and stop until 10 entries, which never come, so it writes at unload.
            string dir = Program("VelveTia.Logging.config", Config("",
                File("count", "LimitLogCount=\"3\"") + File("size", "LimitLogSize=\"12\"") + File("tick", "LimitLogTimeTick=\"1\"") + File("stop", "LimitLogCount=\"10\""),
                "<Logger name=\"App\"><Level level=\"Info\" targets=\"count,size,tick,stop\" /></Logger>"));

            object before = Isolated.Run(dir, () =>
            {
                LoggerGlobal.GlobalInit();
                Logger app = LoggerFactory.GetLogger("App");
                app.Info("one");
                app.Info("two");
                string dirNow = AppDomain.CurrentDomain.BaseDirectory;
                // Read before the sleep: no limit is met yet, so every file is still empty. With a
                // one-character newline, one and two make 8 bytes of 12, and three brings it to
                // 14.
                string held = Read(dirNow, "count.log") + Read(dirNow, "size.log") + Read(dirNow, "tick.log") + Read(dirNow, "stop.log");
                Thread.Sleep(1100);
                // After 1.1 seconds the tick limit is past, the third entry reaches count 3, and
                // size passes 12, so three targets write all three entries together.
                app.Info("three");
                Isolated.Result(held);
            });

            Assert.Equal("", before);
            string nl = Environment.NewLine;
            Assert.Equal("one" + nl + "two" + nl + "three" + nl, Read(dir, "count.log"));
            Assert.Equal("one" + nl + "two" + nl + "three" + nl, Read(dir, "size.log"));
            Assert.Equal("one" + nl + "two" + nl + "three" + nl, Read(dir, "tick.log"));
            // The target flushed at stop is expected to end with one more newline.
            Assert.Equal("one" + nl + "two" + nl + "three" + nl + nl, Read(dir, "stop.log"));
        }

        [Fact]
        public void AsyncTargetsWriteOnTheirQueueThreadAndStopWritesWhatIsQueued()
        {
            // Both Global and the target set isasyn; the layout puts the writing thread's id
            // before each message.
            string dir = Program("VelveTia.Logging.config", Config("IsAsyn=\"true\"",
                File("queued", "isasyn=\"true\" layout=\"{threadid}|{message}\""),
                "<Logger name=\"App\"><Level level=\"Info\" targets=\"queued\" /></Logger>"));

            object early = Isolated.Run(dir, () =>
            {
                LoggerGlobal.GlobalInit();
                Logger app = LoggerFactory.GetLogger("App");
                app.Info("first");
                // Gives the queue thread time to write "first" before the file is read.
                Thread.Sleep(500);
                string written = Read(AppDomain.CurrentDomain.BaseDirectory, "queued.log");
                for (int i = 0; i < 300; i++)
                {
                    app.Info("entry" + i);
                }
                // The stop that unloading runs, called first here: Mono may fail to abort the
                // queue thread while the domain is already unloading.
                typeof(LoggerGlobal).GetMethod("GlobalStop", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, null);
                // The caller's thread id goes back with the file text so the test can tell which
                // thread wrote.
                Isolated.Result(Thread.CurrentThread.ManagedThreadId + ";" + written);
            });

            string[] caller = ((string)early).Split(';');
            Assert.EndsWith("|first" + Environment.NewLine, caller[1]);
            // The line must not carry the caller's id, so the write happened on another thread.
            Assert.False(caller[1].StartsWith(caller[0] + "|"));
            string[] lines = Read(dir, "queued.log").Trim().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            // Stop aborts the queue thread first; an entry it had taken but not yet written is lost.
            Assert.InRange(lines.Length, 300, 301);
            // Whatever is lost, the last entry queued before stop is written.
            Assert.EndsWith("|entry299", lines[lines.Length - 1]);
        }

        [Theory]
        [InlineData("false")]
        [InlineData("true")]
        public void AutoReloadFollowsTheChangedConfigFile(string asyn)
        {
            // Config always emits AutoReload="false", so that copy is removed; two AutoReload
            // attributes on one element would not be well-formed XML.
            string config = Config("AutoReload=\"true\" IsAsyn=\"" + asyn + "\"", File("first", "isasyn=\"true\""), "<Logger name=\"App\"><Level level=\"Info\" targets=\"first\" /></Logger>").Replace("AutoReload=\"false\" ", "");
            string dir = Program("VelveTia.Logging.config", config);

            object written = Isolated.Run(dir, () =>
            {
                LoggerGlobal.GlobalInit();
                LoggerFactory.GetLogger("App").Info("before");
                string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VelveTia.Logging.config");
                // The rewrite points Info at a new target, "second"; $DIR is filled in by hand
                // because Program replaces it only at creation.
                System.IO.File.WriteAllText(file, System.IO.File.ReadAllText(file).Replace("targets=\"first\"", "targets=\"second\"").Replace("<Targets>", "<Targets>" + File("second", "isasyn=\"true\"").Replace("$DIR", AppDomain.CurrentDomain.BaseDirectory)));
                // Logs "after" up to 100 times, 100 ms apart, until second.log shows it, giving
                // the reload about ten seconds.
                for (int i = 0; i < 100 && !Read(AppDomain.CurrentDomain.BaseDirectory, "second.log").Contains("after"); i++)
                {
                    Thread.Sleep(100);
                    LoggerFactory.GetLogger("App").Info("after");
                }
                Isolated.Result(Read(AppDomain.CurrentDomain.BaseDirectory, "second.log"));
            });

            Assert.Contains("before", Read(dir, "first.log"));
            Assert.DoesNotContain("after", Read(dir, "first.log"));
            Assert.Contains("after", (string)written);
            // The inner log records the change event that led to the reload.
            Assert.Contains("激活OnChanged事件", Read(dir, "VelveTia.Logging.log"));
        }

        [Fact]
        public void AProgramEndsByItselfAndHandsOverQueuedEntriesAndCountsAtExit()
        {
            // Counters and a queue are configured so the compiled program can get them by name.
            string dir = Program("VelveTia.Logging.config", Config("IsAsyn=\"true\"", File("a", "isasyn=\"true\""), "<Logger name=\"App\"><Level level=\"Info\" targets=\"a\" /></Logger>",
                "<Counters><Counter name=\"hits\" collectperiod=\"5\" /></Counters><Queues><Queue name=\"jobs\" /></Queues>"));
            // Main returns straight after queueing 300 async entries and 1000 counts, with no stop
            // call, so the results exist only if exit itself hands them over.
            string source = "class P { static void Main() { VelveTia.Logging.LoggerGlobal.GlobalInit();"
                + " for (int i = 0; i < 300; i++) VelveTia.Logging.LoggerFactory.GetLogger(\"App\").Info(\"entry\" + i);"
                + " VelveTia.Logging.Queue.QueueFactory.GetQueue(\"jobs\");"
                + " VelveTia.Logging.Counter.Counter hits = VelveTia.Logging.Counter.CounterFactory.GetCounter(\"hits\");"
                + " hits.OnSaveCountInfo = (k, n) => { System.IO.File.AppendAllText(\"count.txt\", k + \"=\" + n); return true; };"
                + " for (int i = 0; i < 1000; i++) hits.AddCount(\"x\", 1); } }";
            // Built as program.exe in the program folder against the library copy there.
            System.CodeDom.Compiler.CompilerParameters options = new System.CodeDom.Compiler.CompilerParameters(new[] { Path.Combine(dir, "VelveTia.Logging.dll") }, Path.Combine(dir, "program.exe")) { GenerateExecutable = true };
            Assert.Empty(new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(options, source).Errors);

            // The working directory is the program folder, so count.txt and the config are
            // resolved there.
            using (System.Diagnostics.Process program = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("mono", "program.exe") { WorkingDirectory = dir, UseShellExecute = false }))
            {
                // Allows up to a minute for the process to end by itself; if it does not, it is
                // killed so no process is left behind, and the test fails.
                bool ended = program.WaitForExit(60000);
                if (!ended)
                {
                    program.Kill();
                }
                Assert.True(ended);
            }
            Assert.Equal(300, Read(dir, "a.log").Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Length);
            // One save holding all 1000, written at exit.
            Assert.Equal("x=1000", Read(dir, "count.txt"));
        }

        [Fact]
        public void CountersAddUpPerKeyAndSaveOncePeriodHasPassedAndTheRestAtUnload()
        {
            // collectperiod 1 makes hits save about every second.
            string dir = Program("VelveTia.Logging.config", Config("", File("a"), "<Logger name=\"App\"><Level level=\"Info\" targets=\"a\" /></Logger>",
                "<Counters><Counter name=\"hits\" collectperiod=\"1\" /></Counters>"));

            object saved = Isolated.Run(dir, () =>
            {
                LoggerGlobal.GlobalInit();
                List<string> seen = new List<string>();
                Counter hits = CounterFactory.GetCounter("hits");
                int saves = 0;
                // the first save fails: its count is kept for the next one
                hits.OnSaveCountInfo = (key, count) => { if (saves++ == 0) throw new IOException("save failed"); lock (seen) seen.Add(key + "=" + count); return true; };
                // a adds up to 5 across both calls; keys are counted apart.
                hits.AddCount("a", 2);
                hits.AddCount("a", 3);
                hits.AddCount("b", 1);
                // made has no Counter node; the expected CollectPeriod of 3 is what such a counter
                // gets.
                Counter made = CounterFactory.GetCounter("made");
                made.OnSaveCountInfo = (key, count) => { System.IO.File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "unload.txt"), key + "=" + count); return true; };
                made.AddCount("x", 4);
                // Waits up to 75 seconds for two successful saves.
                for (int i = 0; i < 75 && seen.Count < 2; i++)
                {
                    Thread.Sleep(1000);
                }
                // Expected "b=1,a=5": after the failed save, both keys come back in a later save
                // with their full counts.
                lock (seen) Isolated.Result(string.Join(",", seen) + "|" + made.CollectPeriod);
                // more than the counter's thread takes before unload: the rest is handed over then
                for (int i = 0; i < 90000; i++)
                {
                    // 4 + 90000 = 90004, and the file must hold one save of the whole sum.
                    made.AddCount("x", 1);
                }
            });

            Assert.Equal("b=1,a=5|3", saved);
            Assert.Equal("x=90004", Read(dir, "unload.txt"));
        }

        [Fact]
        public void QueueCallsTheCallbackOnItsOwnThread()
        {
            // jobs is configured in lower case, and the test asks for "Jobs" first.
            string dir = Program("VelveTia.Logging.config", Config("", File("a"), "<Logger name=\"App\"><Level level=\"Info\" targets=\"a\" /></Logger>",
                "<Queues><Queue name=\"jobs\" /></Queues>"));

            object seen = Isolated.Run(dir, () =>
            {
                LoggerGlobal.GlobalInit();
                ManualResetEvent done = new ManualResetEvent(false);
                string result = null;
                QueueFactory.GetQueue("Jobs").Enqueue(new MessageInfo("m", 7, "s", message =>
                {
                    // m, 7 and s come from the MessageInfo's Message, Body and StringBody; the
                    // last part compares the callback's thread id with the "caller" value 0.
                    result = message.Message + message.Body + message.StringBody + (Thread.CurrentThread.ManagedThreadId != Isolated.Data<int>("caller"));
                    done.Set();
                    return true;
                }));
                // Waits up to five seconds; on timeout, result stays null and the assert fails.
                done.WaitOne(5000);
                Isolated.Result(result);
                // more than the queue's thread takes before unload: the rest is handed over then
                for (int i = 0; i < 40; i++)
                {
                    // Each of these 40 callbacks sleeps 20 ms, at least 800 ms in all, and every
                    // one must have written its Body to late.txt by the time Run returns.
                    QueueFactory.GetQueue("jobs").Enqueue(new MessageInfo("late", i, "", message =>
                    {
                        Thread.Sleep(20);
                        System.IO.File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "late.txt"), message.Body + ",");
                        return true;
                    }));
                }
            }, "caller", 0);

            Assert.Equal("m7sTrue", seen);
            Assert.Equal(40, Read(dir, "late.txt").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Length);
        }

        [Fact]
        public void TargetsKeepTheirTypeAndMonitorCountsEachWriteByType()
        {
            using (UdpClient udp = NewUdp())
            {
                // Three targets of different types sit on one level; two Info calls give each of
                // them two writes, six in all.
                string dir = Program("VelveTia.Logging.config", Config("", File("a") + "<target name=\"tr\" type=\"trace\" />"
                    + "<target name=\"u\" type=\"udp\" remoteip=\"127.0.0.1\" remoteport=\"" + ((IPEndPoint)udp.Client.LocalEndPoint).Port + "\" />",
                    "<Logger name=\"App\"><Level level=\"Info\" targets=\"a,tr,u\" /></Logger>"));

                object seen = Isolated.Run(dir, () =>
                {
                    StartAndInfo();
                    LoggerFactory.GetLogger("App").Info("again");
                    List<string> types = new List<string>();
                    // TargetList keeps the order of the targets attribute, which fixes the order
                    // File, Trace, Udp.
                    foreach (VelveTia.Logging.Target.ITarget target in LoggerFactory.GetLogger("App").LoggerLevelList["Info"].TargetList)
                    {
                        types.Add(target.TargetType);
                    }
                    Isolated.Result(string.Join(",", types) + "|" + VelveTia.Logging.Monitor.FileLogCount + "," + VelveTia.Logging.Monitor.TraceLogCount + ","
                        + VelveTia.Logging.Monitor.UdpLogCount + "," + VelveTia.Logging.Monitor.GetTotalLogCount());
                }, "text", "counted");

                Assert.Equal("File,Trace,Udp|2,2,2,6", seen);
            }
        }

        [Fact]
        public void LogConvertUnityAndSimpleToolHelpers()
        {
            Exception inner = new InvalidOperationException("inner");
            Exception outer = new ApplicationException("outer", inner);

            // GetTrueException goes down to the innermost exception; one without an inner
            // exception comes back as itself.
            Assert.Same(inner, Unity.GetTrueException(outer));
            Assert.Same(inner, Unity.GetTrueException(inner));
            Assert.Contains("Count: [2]", Unity.BuildObjectInfo(new List<int> { 1, 2 }));
            // ParseSimpleEx reports the inner message, not outer's.
            Assert.Contains("ExceptionMessage:[inner]", LogConvert.ParseSimpleEx(outer).ToString());
            ComplexExEntity complex = LogConvert.ParseComplexEx(outer);
            Assert.Contains("EnvironmentAppDomainName:[#AppDomainName:" + AppDomain.CurrentDomain.FriendlyName + "]", complex.ToString());
            WebExEntity web = LogConvert.ParseWebEx(outer);
            // Outside a web request the web fields stay empty: RequestUrl is null, and the user
            // agent is the last field, empty.
            Assert.Null(web.RequestUrl);
            Assert.Contains("ExceptionType:[System.InvalidOperationException]" + Environment.NewLine, web.ToString());
            Assert.EndsWith("WebUserAgent:[]" + Environment.NewLine, web.ToString());

            DateTime now = DateTime.Now;
            // Root, year, month and day are joined with backslashes, without zero padding, then
            // followed by the file name.
            Assert.Equal("D:\\Logs\\" + now.Year + "\\" + now.Month + "\\" + now.Day + "\\a.log", LogConvert.ParseFullDatePath("D:\\Logs", "a.log"));
            // GetExcuteTime times the action; a 120 ms sleep must give a value from 100 to 2000.
            Assert.InRange(SimpleTool.GetExcuteTime(() => Thread.Sleep(120)), 100, 2000);
        }

        [Fact]
        public void LogUseFileAppendsToTheFileAndMakesItsFolder()
        {
            // A fresh folder per run, with two levels that do not exist yet.
            string file = Path.Combine(Path.GetTempPath(), "velvetia-" + Guid.NewGuid().ToString("N"), "sub", "use.log");

            Log.LogUseFile("first", file);
            Log.LogUseFile("second", file);

            // Appended with no separator or newline.
            Assert.Equal("firstsecond", System.IO.File.ReadAllText(file));
        }
    }
}
