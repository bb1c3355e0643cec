using System;
using System.IO;
using System.Threading;
using Ellavan.ADA.ActiveDirectory;
using Ellavan.ADA.ActiveDirectory.Workflow;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Xunit;

namespace Security.Tests
{
    public class P006ActiveDirectoryTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "p006-" + Guid.NewGuid().ToString("N"));

        public P006ActiveDirectoryTests() { Directory.CreateDirectory(folder); }

        public void Dispose() { try { Directory.Delete(folder, true); } catch (IOException) { } }

        [Fact]
        public void SitUploaderSettings_FirstLoadWritesDefaults_AndAnUndefinedPriorityFallsBackToBelowNormal()
        {
            var manager = new SitUploaderSettingsManager(folder);

            Assert.Equal(ThreadPriority.BelowNormal, manager.Load().UploaderThreadPriority);
            Assert.True(File.Exists(Path.Combine(folder, "ActiveDirectory.SitUploaderSettings.xml")));

            manager.Save(new SitUploaderSettings { UploaderThreadPriorityInt = (int)ThreadPriority.Highest });
            Assert.Equal(ThreadPriority.Highest, new SitUploaderSettingsManager(folder).Load().UploaderThreadPriority);

            manager.Save(new SitUploaderSettings { UploaderThreadPriorityInt = 99 });
            Assert.Equal(ThreadPriority.BelowNormal, manager.Load().UploaderThreadPriority);
        }

        [Fact]
        public void UploadSnapshot_WithStateInTimeOff_ReturnsFalse_AndLeavesTheThreadPriority()
        {
            var configuration = new CommonContainerConfiguration(Guid.NewGuid(), ActiveDirectorySettings.ActiveDirectoryAuditedSystemGuid);
            configuration.ReportingSettings.Enabled = true;
            configuration.AuditSystemSettings.StateInTimeSettings.Enabled = false;
            var before = Thread.CurrentThread.Priority;

            Assert.False(StateInTimeSnapshotUploadHelper.UploadSnapshot(configuration, ThreadPriority.Lowest));
            Assert.Equal(before, Thread.CurrentThread.Priority);
        }
    }
}
