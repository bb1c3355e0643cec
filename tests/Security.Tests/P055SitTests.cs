using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.Common.Sit.CreationPolicy.Adapter;
using Ellavan.Common.Sit.IO;
using Ellavan.Common.Sit.LockPolicy;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Storage;
using Ellavan.Common.Sit.Storage.Adapter;
using Ellavan.Common.Sit.Storage.Decorator;
using Xunit;

namespace Security.Tests
{
    public class P055SitTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "p055_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
        }

        private FileStorage<List<string>> ListStorage(string file) =>
            new FileStorage<List<string>>(file, SystemFileOperators.Instance, new Type[0],
                FunctionCreationPolicy.Create(() => new List<string> { "default" }));

        [Fact]
        public void FileStorage_RoundTrip_ReplacesFileAndGivesDefaultWhenMissing()
        {
            var file = Path.Combine(dir, "sub", "data.xml");
            var storage = ListStorage(file);

            Assert.Equal(new[] { "default" }, storage.Load());
            Assert.False(File.Exists(file));

            storage.Save(new List<string> { "a", "b" });
            storage.Save(new List<string> { "c" });

            Assert.Equal(new[] { "c" }, ListStorage(file).Load());
            Assert.Equal(new[] { file }, Directory.GetFiles(Path.GetDirectoryName(file)));
        }

        [Fact]
        public void FileStorage_Load_PromotesWriteThatWasNotMovedIntoPlace()
        {
            var file = Path.Combine(dir, "data.xml");
            ListStorage(file).Save(new List<string> { "x" });
            File.Move(file, file + ".new");

            Assert.Equal(new[] { "x" }, ListStorage(file).Load());
            Assert.True(File.Exists(file));
        }

        [Fact]
        public void KeyedFileStorage_SharesTheFileBetweenInstances()
        {
            var file = Path.Combine(dir, "keyed.xml");
            var first = new FileStorage<string, int>(file, SystemFileOperators.Instance, new Type[0], FunctionCreationPolicy.Create<string, int>(k => k.Length));
            var second = new FileStorage<string, int>(file, SystemFileOperators.Instance, new Type[0], FunctionCreationPolicy.Create<string, int>(k => -1));

            Assert.Equal(3, first.Load("abc"));
            Assert.Equal(3, second.Load("abc"));
            second.Save("x", 7);
            first.Remove("abc");

            Assert.Equal(new Dictionary<string, int> { { "x", 7 } }, second.GetCurrentState());
        }

        [Fact]
        public void CachingFileStorage_PersistsForANewInstance()
        {
            var file = Path.Combine(dir, "cache.xml");
            var policy = FunctionCreationPolicy.Create<int, string>(k => "new" + k);
            var storage = new CachingFileStorage<int, string>(file, SystemFileOperators.Instance, new Type[0], policy);
            storage.Save(1, "one");
            storage.Load(2);

            var reread = new CachingFileStorage<int, string>(file, SystemFileOperators.Instance, new Type[0], policy);
            Assert.Equal(new Dictionary<int, string> { { 1, "one" }, { 2, "new2" } }, reread.GetCurrentState());
        }

        [Fact]
        public void InMemoryStorage_CreatesOnce_AndKeepsASavedNull()
        {
            int calls = 0;
            var storage = new InMemoryStorage<string>(FunctionCreationPolicy.Create(() => { calls++; return "new"; }));

            Assert.Equal("new", storage.Load());
            Assert.Equal("new", storage.Load());
            storage.Save(null);

            Assert.Null(storage.Load());
            Assert.Equal(1, calls);
        }

        [Fact]
        public void KeyedInMemoryStorage_LoadAddsToState()
        {
            var storage = new InMemoryStorage<int, string>(FunctionCreationPolicy.Create<int, string>(i => "v" + i));
            storage.Load(1);
            storage.Save(2, "two");
            storage.Remove(3);

            Assert.Equal(new Dictionary<int, string> { { 1, "v1" }, { 2, "two" } }, storage.GetCurrentState());
        }

        [Fact]
        public void StorageThreadSafeDecorator_SerialisesCalls_AndUnlocksWhenTargetThrows()
        {
            var sync = new object();
            var target = new OverlapStorage();
            var storage = new StorageThreadSafeDecorator<int>(target, new MonitorResourceLock(sync));

            Task.WaitAll(Enumerable.Range(0, 4).Select(_ => Task.Run(() =>
            {
                for (int i = 0; i < 5; i++)
                    storage.Load();
            })).ToArray());
            Assert.Equal(1, target.MaxActive);

            Assert.Throws<InvalidOperationException>(() => storage.Save(1));
            Assert.False(Monitor.IsEntered(sync));
        }

        [Fact]
        public void MonitorResourceLock_BlocksOnlyTheSameContext()
        {
            var policy = new MonitorResourceLock<string>();
            Task same;
            using (new AutoLock<string>(policy, "a"))
            {
                Assert.True(Task.Run(() => { using (new AutoLock<string>(policy, "b")) { } }).Wait(30000));
                same = Task.Run(() => { using (new AutoLock<string>(policy, "a")) { } });
                Assert.False(same.Wait(200));
            }

            Assert.True(same.Wait(30000));
        }

        [Fact]
        public void MonitorResourceLock_UnlockWithoutLock_Throws()
        {
            Assert.Throws<KeyNotFoundException>(() => new MonitorResourceLock<string>().Unlock("x"));
        }

        [Fact]
        public void Adapters_BindTheContext()
        {
            var keyed = new InMemoryStorage<string, int>(FunctionCreationPolicy.Create<string, int>(k => k.Length));
            var single = new ContextStorageAdapter<string, int>(keyed, "abcd");
            Assert.Equal(4, single.Load());
            single.Save(9);
            Assert.Equal(9, keyed.Load("abcd"));

            var bound = new CreationPolicyAdapter<string, int>(FunctionCreationPolicy.Create<string, int>(s => s.Length), "xyz");
            Assert.Equal(3, new InMemoryStorage<int>(bound).Load());
        }

        [Fact]
        public void StorageConverterAdapter_SaveConvertsIntoTheLoadedValue()
        {
            var inner = new InMemoryStorage<Dictionary<string, int>>(FunctionCreationPolicy.Create(() => new Dictionary<string, int> { { "a", 1 }, { "b", 2 } }));
            var storage = new StorageConverterAdapter<Dictionary<string, int>, int>(inner, d => d["a"], (d, v) => { d["a"] = v; return d; });

            storage.Save(5);

            Assert.Equal(5, storage.Load());
            Assert.Equal(2, inner.Load()["b"]);
        }

        [Fact]
        public void LazyInitializationDisposableProvider_RetriesAfterFailure_AndDisposesInstance()
        {
            int calls = 0;
            var instance = new MemoryStream();
            var provider = new LazyInitializationDisposableProvider<MemoryStream>(
                () => ++calls == 1 ? throw new IOException() : instance, new MonitorResourceLock(new object()));

            Assert.Throws<IOException>(() => provider.Get());
            Assert.Same(instance, provider.Get());
            provider.Dispose();

            Assert.False(instance.CanRead);
            Assert.Throws<ObjectDisposedException>(() => provider.Get());
        }

        private sealed class OverlapStorage : IStorage<int>
        {
            private int active;

            public int MaxActive { get; private set; }

            public int Load()
            {
                int now = Interlocked.Increment(ref active);
                MaxActive = Math.Max(MaxActive, now);
                Thread.Sleep(5);
                Interlocked.Decrement(ref active);
                return now;
            }

            public void Save(int instance) => throw new InvalidOperationException();
        }
    }
}
