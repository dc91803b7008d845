/*
 * Checks the mail, event-log and MSMQ targets end to end. Each test builds a config with
 * LoggingJobTests' Config and Program helpers and logs inside an isolated program through
 * Isolated.Run. Only after that program is unloaded does it read what arrived in the mail folder,
 * the event log or the queues. A fresh GUID in every subject, message or queue path keeps one
 * run's output apart from any earlier run's. Mail polls for a delivered message and returns its
 * headers with the decoded body.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Messaging;
using VelveTia.Logging;
using VelveTia.Logging.Entity;
using Xunit;
using static VelveTia.Tests.Logging.LoggingJobTests;

namespace VelveTia.Tests.Logging
{
    /// <summary>
    /// The mail, event log and MSMQ targets against this machine's replacements (README):
    /// aiosmtpd writing mails under VELVETIA_MAILDIR, Mono's file-backed event log and Mono's
    /// System.Messaging over rabbitmq-server.
    /// </summary>
    public class DeliveryTests
    {
        /// <summary>
        /// Polls up to 50 times, 100 ms apart (about five seconds), and returns "" when no file
        /// with the subject turns up. The mail text is split at its first blank line, so the result
        /// is the raw headers, a blank line, then the body decoded from base64 as UTF-8.
        /// </summary>
        public static string Mail(string subject)
        {
            // Delivered mails are read from the "new" folder of the directory the environment
            // variable names. Every poll reads each file there in full, looking for the subject
            // header.
            string dir = Path.Combine(Environment.GetEnvironmentVariable("VELVETIA_MAILDIR"), "new");
            for (int i = 0; i < 50; i++)
            {
                string file = Directory.GetFiles(dir).FirstOrDefault(f => System.IO.File.ReadAllText(f).Contains("Subject: " + subject));
                if (file != null)
                {
                    // headers, then the base64 body decoded
                    string[] parts = System.IO.File.ReadAllText(file).Split(new[] { "\n\n" }, 2, StringSplitOptions.None);
                    return parts[0] + "\n\n" + System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(parts[1].Trim()));
                }
                System.Threading.Thread.Sleep(100);
            }
            return "";
        }

        /// <summary>
        /// The layout is XML-escaped, so the parsed attribute is &lt;b&gt;{message}&lt;/b&gt;;
        /// attrs is pasted in as raw attribute text, such as a limit.
        /// </summary>
        private static string MailTarget(string name, string subject, string attrs = "")
        {
            return "<target name=\"" + name + "\" type=\"mail\" mailserver=\"127.0.0.1\" frommail=\"log@velvetia.test\" tomail=\"ops@velvetia.test\" subject=\""
                + subject + "\" isbodyhtml=\"true\" encode=\"utf-8\" layout=\"&lt;b&gt;{message}&lt;/b&gt;\" " + attrs + " />";
        }

        [Fact]
        public void MailTargetSendsEachEntryHeldEntriesTogetherAndWhatItHoldsAtStop()
        {
            string id = Guid.NewGuid().ToString("N");
            // The third target's type is rewritten from "mail" to "email", so that spelling must
            // also give a mail target. With a limit of 10 and a single Error, that target can only
            // send when the program stops.
            string dir = Program("VelveTia.Logging.config", Config("",
                MailTarget("now", "now-" + id) + MailTarget("held", "held-" + id, "LimitLogCount=\"2\"") + MailTarget("stop", "stop-" + id, "LimitLogCount=\"10\"").Replace("\"mail\"", "\"email\""),
                "<Logger name=\"App\"><Level level=\"Info\" targets=\"now\" /><Level level=\"Warn\" targets=\"held\" /><Level level=\"Error\" targets=\"stop\" /></Logger>"));

            Isolated.Run(dir, () =>
            {
                LoggerGlobal.GlobalInit();
                Logger app = LoggerFactory.GetLogger("App");
                // Info goes to "now", which has no limit and mails at once; the two Warns reach
                // held's count of 2 and so share one mail.
                app.Info("mailed");
                app.Warn("first held");
                app.Warn("second held");
                app.Error("sent at stop");
            });

            string now = Mail("now-" + id);
            Assert.Contains("From: log@velvetia.test", now);
            Assert.Contains("To: ops@velvetia.test", now);
            // The content type follows from isbodyhtml, the charset from encode.
            Assert.Contains("Content-Type: text/html; charset=utf-8", now);
            Assert.Contains("<b>mailed</b>", now);
            string held = Mail("held-" + id);
            Assert.Contains("<b>first held</b>", held);
            Assert.Contains("<b>second held</b>", held);
            Assert.Contains("<b>sent at stop</b>", Mail("stop-" + id));
        }

        [Fact]
        public void EventTargetWritesAnEntryOfItsLogAndSource()
        {
            string id = Guid.NewGuid().ToString("N");
            string dir = Program("VelveTia.Logging.config", Config("",
                "<target name=\"ev\" type=\"eventlog\" logname=\"VelveTiaTest\" source=\"VelveTiaSource\" layout=\"event:{message}\" />",
                "<Logger name=\"App\"><Level level=\"Info\" targets=\"ev\" /></Logger>"));

            Isolated.Run(dir, () =>
            {
                LoggerGlobal.GlobalInit();
                // The lambda takes the id from Isolated's data under the key "id" given after it,
                // not from the test's local variable.
                LoggerFactory.GetLogger("App").Info(Isolated.Data<string>("id"));
            }, "id", id);

            // The event log is read after the program has gone. Single needs exactly one entry
            // with this run's id, and that entry's source must be the one configured.
            EventLogEntry entry = new EventLog("VelveTiaTest").Entries.Cast<EventLogEntry>().Single(e => e.Message == "event:" + id);
            Assert.Equal("VelveTiaSource", entry.Source);
        }

        [Fact]
        public void MsmqTargetSendsTheTextOrTheProxEntity()
        {
            string id = Guid.NewGuid().ToString("N");
            // Both queue paths carry the id, so each run reads fresh private queues. "text" sends
            // the laid-out string, while "object" has no issendstring and sends an MSMQProxEntity.
            string dir = Program("VelveTia.Logging.config", Config("",
                "<target name=\"text\" type=\"msmq\" path=\".\\private$\\velvetia-text-" + id + "\" issendstring=\"true\" layout=\"msmq:{message}\" />"
                + "<target name=\"object\" type=\"msmq\" path=\".\\private$\\velvetia-object-" + id + "\" />",
                "<Logger name=\"App\"><Level level=\"Info\" targets=\"text\" /><Level level=\"Warn\" targets=\"object\" /></Logger>"));

            Isolated.Run(dir, () =>
            {
                LoggerGlobal.GlobalInit();
                Logger app = LoggerFactory.GetLogger("App");
                app.Info(Isolated.Data<string>("id"));
                app.Info("second " + Isolated.Data<string>("id"));
                app.Warn(LogConvert.ParseSimpleEx(new InvalidOperationException("queued boom")), Isolated.Data<string>("id"));
                app.Warn(LogConvert.ParseSimpleEx(new InvalidOperationException("second boom")), Isolated.Data<string>("id"));
            }, "id", id);

            // Each reader needs an XmlMessageFormatter naming the body type to get the body back.
            // Receive waits up to five seconds and takes messages in the order they were sent.
            MessageQueue text = new MessageQueue(".\\private$\\velvetia-text-" + id) { Formatter = new XmlMessageFormatter(new[] { typeof(string) }) };
            Assert.Equal("msmq:" + id, text.Receive(TimeSpan.FromSeconds(5)).Body);
            Assert.Equal("msmq:second " + id, text.Receive(TimeSpan.FromSeconds(5)).Body);
            MessageQueue objects = new MessageQueue(".\\private$\\velvetia-object-" + id) { Formatter = new XmlMessageFormatter(new[] { typeof(MSMQProxEntity) }) };
            MSMQProxEntity entity = (MSMQProxEntity)objects.Receive(TimeSpan.FromSeconds(5)).Body;
            // The entity's CustomerInfo carries the text passed beside the exception, and
            // MessageObject carries the SimpleExEntity made by ParseSimpleEx.
            Assert.Equal(id, entity.CustomerInfo);
            Assert.False(string.IsNullOrEmpty(entity.HostIP));
            Assert.Equal("queued boom", ((SimpleExEntity)entity.MessageObject).ExceptionMessage);
            Assert.Equal("second boom", ((SimpleExEntity)((MSMQProxEntity)objects.Receive(TimeSpan.FromSeconds(5)).Body).MessageObject).ExceptionMessage);
        }
    }
}
