using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Ellavan.ADA.ActiveDirectory;
using Ellavan.ADA.ActiveDirectory.Workflow;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Settings;
using Ellavan.Auditing.Workflow;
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

        // Retention deletes a dump it selects (an empty one, with no cache to keep) and leaves the folder's other files.
        [Fact]
        public void SummaryDumpsRetention_DeletesASelectedDump_AndKeepsTheFoldersOtherFiles()
        {
            var scope = new ScopeCommonSettings { Id = Guid.NewGuid(), Name = "corp.local" };
            var repository = RepositoryFactory.CreateRepository(folder, scope.Name, scope.Id);
            string dump = Path.Combine(repository.AdSummaryDumpsDirectory, "2026_01_05_10_00_00_000-00000001.dump");
            string settings = Path.Combine(repository.AdSummaryDumpsDirectory, "AdSummary.cfg");
            File.WriteAllBytes(dump, new byte[0]);
            File.WriteAllText(settings, "");

            new AdSummaryDumpsRetention(scope, repository, 0).PerformRetention(DateTime.UtcNow);

            Assert.False(File.Exists(dump));
            Assert.True(File.Exists(settings));
        }

        // An incremental run whose processing fails (no domain to load the schema from) leaves its parent no success status.
        [Fact]
        public void StateInTimeIncrementalRun_ThatFails_IsNotReportedAsSuccess()
        {
            var settings = new ActiveDirectorySettings();
            settings.ScopeSettings.Id = Guid.NewGuid();
            settings.ScopeSettings.Name = "corp.local";
            var repository = RepositoryFactory.CreateRepository(folder, "corp.local", settings.ScopeSettings.Id);
            var collector = new CollectorSettingsManager(repository.RealTimeDirectory);
            var collected = collector.LoadCollectorSettings();
            collected.TimeOfSnapshot = new DateTime(2026, 1, 5);
            collector.SaveCollectorSettings(collected);
            string status = Path.Combine(folder, "inc.stat");
            var factory = Activator.CreateInstance(typeof(StateInTimeIncWorkflowExecutor).Assembly.GetType("StateInTimeWorkflowFactory", true),
                null, settings, repository, null, null, status);

            using (var server = new IpcWorkflowResultStatusServer(status, "corp.local"))
            {
                server.OpenConnection();
                Assert.Throws<TargetInvocationException>(() => factory.GetType().GetMethod("RunAdsitIncrementalProcessing", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(factory, null));
                Assert.Equal(WorkflowComponentStatus.Failed, server.GetStatus().Status);
            }
        }
    }
}
