using System.Diagnostics;
using System.IO;
using Ellavan.Spa.Msi.Diagnostics.NLog;
using Microsoft.Deployment.WindowsInstaller;
using NLog;
using NLog.Config;
using Xunit;

namespace Security.Tests
{
    public class P146MsiLogTargetTests
    {
        private static string LogThroughTarget(Session session, string message)
        {
            var config = new LoggingConfiguration();
            var target = new MsiLogTarget { Layout = "${level}|${message}" };
            config.AddRuleForAllLevels(target);
            // Other tests trace from their own threads: the writer is synchronized and read under its lock.
            var text = new System.Text.StringBuilder();
            var writer = TextWriter.Synchronized(new StringWriter(text));
            var listener = new TextWriterTraceListener(writer);
            Trace.Listeners.Add(listener);
            try
            {
                using (var factory = new LogFactory(config))
                {
                    MsiLogTarget.SetCurrentSession(session);
                    factory.GetLogger("setup").Info(message);
                    factory.Flush();
                }
                listener.Flush();
                lock (writer)
                {
                    return text.ToString();
                }
            }
            finally
            {
                MsiLogTarget.SetCurrentSession(null);
                Trace.Listeners.Remove(listener);
            }
        }

        [Fact]
        public void Write_RendersLayoutIntoCurrentMsiSession()
        {
            Assert.Contains("MSI: Info|installing", LogThroughTarget(new Session(), "installing"));
        }

        [Fact]
        public void Write_WithoutSessionDropsEvent()
        {
            Assert.DoesNotContain("dropped", LogThroughTarget(null, "dropped"));
        }
    }
}
