using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.IO;
using Ellavan.Common.Sit.LockPolicy;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.OperationService.Attempts;
using Ellavan.Common.Sit.OperationService.Configuration;
using Ellavan.Common.Sit.OperationService.Configuration.Retry;
using Ellavan.Common.Sit.OperationService.Configuration.Schedule;
using Ellavan.Common.Sit.OperationService.Exceptions;
using Ellavan.Common.Sit.OperationService.Factory;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.OperationService.Messaging;
using Ellavan.Common.Sit.OperationService.Messaging.External;
using Ellavan.Common.Sit.OperationService.Messaging.Handler;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Storage;
using Xunit;

namespace Security.Tests
{
    public class P061OperationServiceTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "p061_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
        }

        // Every log call does nothing (the logs are interfaces of many members).
        private sealed class NullLog<T> : RealProxy
        {
            private NullLog() : base(typeof(T)) { }

            public override IMessage Invoke(IMessage msg) =>
                new ReturnMessage(null, null, 0, null, (IMethodCallMessage)msg);

            public static T Create() => (T)new NullLog<T>().GetTransparentProxy();
        }

        private sealed class Service : OperationServiceCore
        {
            private readonly Action<int> body;
            public int Runs;

            public Service(IStorage<Attempt> storage, Action<int> body = null)
                : base(NullLog<ILog>.Create(), "test".ToCommonOperationKey(), storage)
            {
                this.body = body ?? (n => { });
            }

            public Attempt LastAttempt => GetLastAttemptCore();

            protected override void OperationCore(ICancellationToken cancellationToken) =>
                body(Interlocked.Increment(ref Runs));
        }

        private sealed class FailingProvider : IProvider<string>
        {
            public string Get() => throw new IOException("database is gone");
        }

        private sealed class RecordingHandler : IMessageHandler
        {
            public readonly List<OperationKey> Forced = new List<OperationKey>();

            public void HandleMessage(Message message)
            {
                lock (Forced)
                    Forced.Add(((ForceOperationMessage)message).Key);
            }
        }

        private static IStorage<Attempt> MemoryStorage() =>
            new InMemoryStorage<Attempt>(FunctionCreationPolicy.Create<Attempt>(() => null));

        private static ServiceConfiguration Config(ScheduleOptions schedule, RetryOptions onFailed) =>
            new ServiceConfiguration(true, ThreadPolicy.NewBackgroundThread, schedule, NoRetryOptions.Instance, onFailed);

        private static bool WaitFor(Func<bool> condition, int timeoutMs = 10000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMs)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }

        [Fact]
        public void PeriodicSchedule_RunsTheOperationAgainEachPeriod()
        {
            using (var service = new Service(MemoryStorage()))
            {
                var options = new PereodicScheduleOptions(TimeSpan.FromSeconds(1), false);
                service.Start();
                service.SetConfiguration(Config(options, NoRetryOptions.Instance));

                Assert.True(WaitFor(() => service.Runs >= 2), "runs: " + service.Runs);
                Assert.Equal(options, Assert.IsType<ScheduleAttempt>(service.LastAttempt).ScheduleOptions);
            }
        }

        [Fact]
        public void Force_RunsOnce_AndAFailedRunIsRetriedUnderItsRetryOptions()
        {
            using (var service = new Service(MemoryStorage(), n => { if (n == 1) throw new InvalidOperationException("first run fails"); }))
            {
                service.Start();
                service.SetConfiguration(Config(new NoScheduleOptions(false), new PereodicRetryOptions(TimeSpan.FromSeconds(1), 1)));
                service.Force();

                Assert.True(WaitFor(() => service.LastAttempt is RetryAttempt r && r.State == AttemptState.Finished), "last: " + service.LastAttempt);
                var retry = (RetryAttempt)service.LastAttempt;
                Assert.Equal(OperationResult.Succeeded, retry.Result);
                Assert.Equal(1, retry.RetryCount);
                Assert.Equal(2, service.Runs);
            }
        }

        [Fact]
        public void FailingProviderBehindTheAbortProxy_RecordsTheRunAsAborted()
        {
            var provider = new FailingProvider().AddThrowingAbortOperationExceptionProxy("Database");
            Exception thrown = null;
            using (var service = new Service(MemoryStorage(), n =>
            {
                try { provider.Get(); }
                catch (Exception ex) { thrown = ex; throw; }
            }))
            {
                service.Start();
                service.SetConfiguration(Config(new NoScheduleOptions(false), NoRetryOptions.Instance));
                service.Force();

                Assert.True(WaitFor(() => service.LastAttempt?.State == AttemptState.Finished));
                Assert.Equal(OperationResult.Aborted, service.LastAttempt.Result);
                var abort = Assert.IsType<AbortOperationException>(thrown);
                Assert.Contains("Database", abort.Message);
                Assert.IsType<IOException>(abort.InnerException);
            }
        }

        [Fact]
        public void Start_AfterAProcessEndedDuringARun_DropsTheStoredAttemptAsUnknown()
        {
            var file = Path.Combine(dir, "attempt.xml");
            var knownTypes = new[] { typeof(PereodicScheduleOptions), typeof(NoScheduleOptions), typeof(DailyScheduleOptions) };
            IStorage<Attempt> Storage() => new FileStorage<Attempt>(file, SystemFileOperators.Instance, knownTypes, FunctionCreationPolicy.Create<Attempt>(() => null));

            var options = new PereodicScheduleOptions(TimeSpan.FromHours(1), false);
            var running = ScheduleAttempt.Start(ScheduleAttempt.Schedule(DateTime.UtcNow, options), DateTime.UtcNow);
            Storage().Save(running);
            Assert.Equal(AttemptState.Running, Storage().Load().State);

            using (var service = new Service(Storage()))
            {
                service.Start();

                var dropped = Assert.IsType<ScheduleAttempt>(Storage().Load());
                Assert.Equal(AttemptState.Finished, dropped.State);
                Assert.Equal(OperationResult.Unknown, dropped.Result);
                Assert.Equal(options, dropped.ScheduleOptions);
                Assert.Equal(0, service.Runs);
            }
        }

        [Fact]
        public void FileOperationForcer_HandsOnTheKeysWrittenToTheRequestFile_AndEmptiesIt()
        {
            Directory.CreateDirectory(dir);
            var file = Path.Combine(dir, "force.xml");
            IStorage<List<OperationKey>> Storage() => new FileStorage<List<OperationKey>>(file, SystemFileOperators.Instance, new Type[0], FunctionCreationPolicy.Create<List<OperationKey>>(() => null));
            var handler = new RecordingHandler();
            var key = "Collect".ToCommonOperationKey();

            using (var forcer = new FileOperationForcer(file, new NoLockPolicy(), handler, Storage(), NullLog<FileOperationForcer.ILog>.Create()))
            {
                forcer.Start();
                new FileOperationForcerClient(Storage()).Put(new List<OperationKey> { key, key });

                Assert.True(WaitFor(() => { lock (handler.Forced) return handler.Forced.Count > 0; }));
                Assert.True(WaitFor(() => Storage().Load()?.Count == 0));
                lock (handler.Forced)
                    Assert.Equal(new OperationKey[] { key }, handler.Forced);
            }
        }

        [Fact]
        public void StopThenStart_RunsAgainUnderTheUnchangedConfiguration()
        {
            using (var service = new Service(MemoryStorage()))
            {
                var config = Config(new PereodicScheduleOptions(TimeSpan.FromSeconds(1), false), NoRetryOptions.Instance);
                service.Start();
                service.SetConfiguration(config);
                service.Stop();
                service.Start();
                service.SetConfiguration(config);
                Assert.True(WaitFor(() => service.Runs >= 1), "runs: " + service.Runs);
            }
        }

        // A child whose start fails the first time one is made.
        private sealed class Child : OperationServiceCore
        {
            private readonly bool failStart;
            public bool Started;

            public Child(OperationKey key, bool failStart) : base(NullLog<ILog>.Create(), key, MemoryStorage())
            {
                this.failStart = failStart;
            }

            protected override void OnStart()
            {
                if (failStart)
                    throw new IOException("not ready");
                base.OnStart();
                Started = true;
            }

            protected override void OperationCore(ICancellationToken cancellationToken) { }
        }

        private sealed class ChildFactory : IOperationServiceFactory
        {
            public readonly List<Child> Created = new List<Child>();

            public IOperationService Create(OperationKey key)
            {
                var child = new Child(key, Created.Count == 0);
                Created.Add(child);
                return child;
            }
        }

        private sealed class Master : MasterOperationService
        {
            public Master(IOperationServiceFactory factory, IProvider<IReadOnlyDictionary<OperationKey, ServiceConfiguration>> children)
                : base(factory, NullLog<IOperationServiceMessageHandler>.Create(), children, NullLog<ILog>.Create(), "master".ToCommonOperationKey(), MemoryStorage())
            {
            }

            public void RunOnce() => OperationCore(Ellavan.Common.Sit.Cancellation.CancellationToken.None);
        }

        [Fact]
        public void MasterService_AddsAgainAChildWhoseStartFailed()
        {
            var key = "child".ToCommonOperationKey();
            var factory = new ChildFactory();
            var children = new InstanceProvider<IReadOnlyDictionary<OperationKey, ServiceConfiguration>>(new Dictionary<OperationKey, ServiceConfiguration>
                { { key, Config(new NoScheduleOptions(false), NoRetryOptions.Instance) } });
            var master = new Master(factory, children);
            try
            {
                master.RunOnce();
                master.RunOnce();
                Assert.Equal(2, factory.Created.Count);
                Assert.True(factory.Created[1].Started);
            }
            finally
            {
                factory.Created.ForEach(child => child.Dispose());
            }
        }
    }
}
