/*
 * Runs in the test process itself, with no isolated program: GlobalInit must find the config
 * beside the running program, and Info must write today's date in brackets and the text into
 * logs/info.log.
 */
using System;
using System.IO;
using VelveTia.Logging;
using Xunit;

namespace VelveTia.Tests.Logging
{
    public class LoggerTests
    {
        [Fact]
        public void GlobalInitReadsConfigBesideProgramAndInfoWritesLaidOutText()
        {
            LoggerGlobal.GlobalInit();
            string text = "hello " + Guid.NewGuid();

            LoggerFactory.GetLogger("App").Info(text);

            string logged = File.ReadAllText(Path.Combine(Environment.CurrentDirectory, "logs/info.log"));
            Assert.Contains("[" + DateTime.Now.ToString("yyyy-MM-dd") + "] " + text, logged);
        }
    }
}
