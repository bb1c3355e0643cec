using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.Threading;
using Xunit;

namespace Security.Tests
{
    /// <summary>030: the status file a scope-item child writes and its parent reads, the exit code
    /// of a child process, and the single-instance lock of a scope-item run.</summary>
    public class P030WorkflowTests : IDisposable
    {
        readonly string _statusFile = Path.Combine(Path.GetTempPath(), "ipc-" + Guid.NewGuid().ToString("N") + ".stat");

        public void Dispose()
        {
            try { File.Delete(_statusFile); } catch (IOException) { }
        }

        [Fact]
        public void StatusFile_ChildReportsError_ParentReadsFailedWithMessages()
        {
            using (var server = new IpcWorkflowResultStatusServer(_statusFile, "dc1"))
            {
                server.OpenConnection();
                new IpcWorkflowResultStatusClient(_statusFile).SetStatus(new[]
                {
                    new ServiceRecord("started", "dc1", Status.Information, "ADA"),
                    new ServiceRecord("LDAP unreachable", "dc1", Status.Error, "ADA"),
                });

                var result = server.GetStatus();
                Assert.Equal(WorkflowComponentStatus.Failed, result.Status);
                Assert.Contains("LDAP unreachable", result.Description);
            }
        }

        [Fact]
        public void StatusFile_ChildWroteNothing_ParentGetsFailed()
        {
            using (var server = new IpcWorkflowResultStatusServer(_statusFile, "dc1"))
            {
                server.OpenConnection();
                var result = server.GetStatus();
                Assert.Equal(WorkflowComponentStatus.Failed, result.Status);
                Assert.Contains("dc1", result.Description);
            }
        }

        [Theory]
        [InlineData(0, WorkflowComponentStatus.Completed)]
        [InlineData(1, WorkflowComponentStatus.Failed)]
        public void ProcessComponent_ExitCodeGivesStatus(int exitCode, WorkflowComponentStatus expected)
        {
            var component = new ProcessWorkflowComponent(new ProcessStartInfo("/bin/sh", "-c \"exit " + exitCode + "\"") { UseShellExecute = false }, TimeSpan.FromMinutes(1));
            Assert.Equal(expected, component.Run(new Ellavan.Common.Services.Threading.CancellationTokenSource().Token).Status);
        }

        sealed class ScopeRun : ScopeItemWorkflowExecutionManager
        {
            public readonly Guid Scope = Guid.NewGuid();
            public bool OtherRunCouldEnter = true;
            public Exception Logged;
            readonly Action _work;
            public ScopeRun(Action work = null) { _work = work; }

            protected override SynchronizedExecutor CreateExecutor() => new Executor(this);
            protected override void LogError(Exception e) { Logged = e; }

            sealed class Executor : SynchronizedWorkflowExecutor
            {
                readonly ScopeRun _run;
                public Executor(ScopeRun run) : base(run.Scope, "TestCollector") { _run = run; }

                protected override IWorkflow CreateWorkflow()
                {
                    var workflow = new Workflow();
                    workflow.AddWorkItem(new ActionWorkItem(() =>
                    {
                        // Another run of the same scope item (here: another thread) must not get in.
                        var other = new Thread(() =>
                        {
                            using (var instance = new SingleInstance(CreateInstanceId(_run.Scope, "TestCollector")))
                                _run.OtherRunCouldEnter = instance.TryMakeSingleInstance(0);
                        });
                        other.Start();
                        other.Join();
                        _run.Work();
                    }));
                    return workflow;
                }
            }

            void Work() => _work?.Invoke();
        }

        [Fact]
        public void ScopeItemRun_HoldsTheSingleInstanceLockWhileItRuns()
        {
            var run = new ScopeRun();
            run.Execute();
            Assert.False(run.OtherRunCouldEnter);
        }

        [Fact]
        public void ScopeItemRun_FailureIsLoggedAndRethrown()
        {
            var run = new ScopeRun(() => throw new InvalidOperationException("collector broke"));
            var thrown = Assert.Throws<InvalidOperationException>(() => run.Execute());
            Assert.Same(thrown, run.Logged);
        }

        // A tenant's first scope item is written to a new map, which the next validation reads back.
        [Fact]
        public void TenantScopeValidator_FirstScopeItem_IsKeptInANewMap()
        {
            var folder = Path.Combine(Path.GetTempPath(), "P030-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var id = Guid.NewGuid().ToString();
            new TenantScopeValidator(folder, id, "contoso").Validate();
            new TenantScopeValidator(folder, id, "contoso").Validate();
            var map = File.ReadAllText(Path.Combine(folder, "TenantToScopeMap.xml"));
            Directory.Delete(folder, true);
            Assert.Contains("<TenantName>contoso</TenantName>", map);
            Assert.Contains(id, map);
        }

        // The map file can't be made (its folder is missing): the map's lock is given back, so the next
        // validator (here on another thread) fails the same way instead of waiting for ever.
        [Fact]
        public void TenantScopeValidator_MapFileNotMade_ReleasesTheMapLock()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "missing");
            Action validate = () => new TenantScopeValidator(folder, Guid.NewGuid().ToString(), "contoso").Validate();
            Assert.Throws<DirectoryNotFoundException>(validate);
            var next = System.Threading.Tasks.Task.Run(() => Assert.Throws<DirectoryNotFoundException>(validate));
            Assert.True(next.Wait(TimeSpan.FromSeconds(10)));
        }
    }
}
