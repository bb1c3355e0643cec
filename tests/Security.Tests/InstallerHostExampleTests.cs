using System.Diagnostics;
using System.IO;
using Ellavan.ADA.SetupOperations;
using Xunit;

namespace Security.Tests
{
    /// <summary>The installer entries that have no test of their own (020); 091, 146 and 001 have theirs.</summary>
    public class InstallerHostExampleTests
    {
        [Fact]
        public void RenvatiaUpgrader_Upgrade_LogsFailureInsteadOfFailingTheSetup()
        {
            var text = new System.Text.StringBuilder();
            var writer = TextWriter.Synchronized(new StringWriter(text));
            var listener = new TextWriterTraceListener(writer);
            Trace.Listeners.Add(listener);
            try
            {
                // No task scheduler (nor the lost name resources) here: the upgrade fails inside.
                RenvatiaUpgrader.Upgrade();
                listener.Flush();
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
            lock (writer)
            {
                Assert.Contains("Error on upgrade", text.ToString());
            }
        }
    }
}
