using System;
using System.IO;
using System.Linq;
using Ellavan.CommonAPI.Diagnostics;
using Ellavan.CommonAPI.Diagnostics.TraceLogger;
using Ellavan.CommonAPI.Interfaces;
using Xunit;

namespace Security.Tests
{
    public class P072DiagnosticsTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "P072_" + Guid.NewGuid().ToString("N"));

        public P072DiagnosticsTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        private static string ReadShared(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        private sealed class TestNotificationsReader : NotificationsReaderBase
        {
            public TestNotificationsReader() : base("notifications.xml", "<DDCNotifications />", new NullLogWriter()) { }
        }

        [Fact]
        public void FileLogWriter_WritesToTracingFolder_OnlyUpToItsLevel()
        {
            var writer = new FileLogWriter(_folder, RichTraceLevel.Verbose, "P072");
            writer.TraceError("error-line");
            writer.TraceVerbose("verbose-line");
            writer.TraceDebug("debug-line");

            string log = ReadShared(Directory.GetFiles(Path.Combine(_folder, "Tracing"), "*_P072.log").Single());
            Assert.Contains("Error: error-line", log);
            Assert.Contains("Verbose: verbose-line", log);
            Assert.DoesNotContain("debug-line", log);
        }

        [Fact]
        public void ReopenableTraceListener_RollsOverAFullFile_AndReopensADeletedOne()
        {
            string path = Path.Combine(_folder, "trace.log");
            using (var full = File.Create(path))
                full.SetLength(ReopenableTraceListener.MaxFileSize);

            using (var listener = new ReopenableTraceListener(path))
            {
                listener.WriteLine("first");
                listener.Flush();
                Assert.Equal(ReopenableTraceListener.MaxFileSize, new FileInfo(path + ".bak").Length);
                Assert.Equal("first" + Environment.NewLine, ReadShared(path));

                File.Delete(path);
                listener.WriteLine("second");
                listener.Flush();
                Assert.Equal("second" + Environment.NewLine, ReadShared(path));
            }
        }

        [Fact]
        public void ReopenableTraceListener_DropsLinesItCannotWrite_WithoutThrowing()
        {
            string path = Path.Combine(_folder, "missing", "trace.log");
            using (var listener = new ReopenableTraceListener(path))
            {
                listener.WriteLine("lost");
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                listener.WriteLine("kept");
                listener.Flush();
            }

            Assert.Equal("kept" + Environment.NewLine, ReadShared(path));
        }

        [Fact]
        public void NotificationsReader_ReadsBackWhatItWrote()
        {
            var reader = new TestNotificationsReader();
            var list = new NotificationsList();
            var stamp = new DateTime(2024, 3, 1, 10, 0, 0, DateTimeKind.Utc);
            list.Notifications.Add(new Notification("key", stamp));

            Assert.True(reader.TryWrite(list, _folder));
            Assert.True(reader.TryRead(out NotificationsList read, _folder));
            var entry = read.Notifications.Single();
            Assert.Equal(("key", stamp), (entry.Message, entry.Timestamp.ToUniversalTime()));
        }
    }
}
