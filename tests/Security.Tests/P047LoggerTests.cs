using System;
using System.IO;
using System.Linq;
using Ellavan.Common.Logger.ObjectModel;
using Xunit;
using Logger = Ellavan.Common.Logger.Client.Logger;

namespace Security.Tests
{
    public class P047LoggerTests
    {
        static string ReadLogs(string dir) =>
            string.Concat(Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Select(File.ReadAllText));

        [Fact]
        public void DirectoryListener_WritesSourceMessagesAtOrBelowItsLevelUntilRemoved()
        {
            var dir = Path.Combine(Path.GetTempPath(), "P047" + Guid.NewGuid().ToString("N"));
            var key = Guid.NewGuid();
            var name = "src" + Guid.NewGuid().ToString("N");
            Logger.AddDirectoryListener(key, new DirectoryListenerInfo { Name = "t", Path = dir, Level = TraceLevel.Info });
            Logger.AddOrUpdateSource(key, new TraceSourceId(name), TraceLevel.Warning);
            try
            {
                var source = new TraceSourceId(name);
                Assert.True(Logger.HasLevel(key, source, TraceLevel.Error));
                Assert.False(Logger.HasLevel(key, source, TraceLevel.Verbose));
                Logger.TraceError(source, "error-" + name);
                Logger.TraceVerbose(source, "verbose-" + name);
            }
            finally
            {
                Logger.RemoveDirectoryListener(key);
            }
            Logger.TraceError(new TraceSourceId(name), "after-" + name);

            var logs = ReadLogs(dir);
            Assert.Contains("error-" + name, logs);
            Assert.DoesNotContain("verbose-" + name, logs);
            Assert.DoesNotContain("after-" + name, logs);
            Directory.Delete(dir, true);
        }
    }
}
