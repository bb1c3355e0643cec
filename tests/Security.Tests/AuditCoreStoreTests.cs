using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Ellavan.AuditCore;
using Xunit;

namespace Security.Tests
{
    /// <summary>Each AuditCore test works in a fresh data folder; the other process is tests/AuditCoreProbe.</summary>
    [CollectionDefinition("AuditCoreData", DisableParallelization = true)]
    public class AuditCoreDataCollection { }

    public abstract class AuditCoreTestBase : IDisposable
    {
        protected readonly string DataFolder = Path.Combine(Path.GetTempPath(), "auditcore-" + Guid.NewGuid().ToString("N"));

        protected AuditCoreTestBase()
        {
            Environment.SetEnvironmentVariable("ELLAVAN_AUDITCORE_DATA", DataFolder);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("ELLAVAN_AUDITCORE_DATA", null);
            try { Directory.Delete(DataFolder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        protected Process StartProbe(params string[] args)
        {
            var exe = Path.GetFullPath(Path.Combine(System.IO.Path.GetDirectoryName(typeof(Security.Tests.DataModelTests).Assembly.Location), "..", "..", "..", "AuditCoreProbe", "bin", new DirectoryInfo(System.IO.Path.GetDirectoryName(typeof(Security.Tests.DataModelTests).Assembly.Location).TrimEnd(Path.DirectorySeparatorChar)).Name, "AuditCoreProbe.exe"));
            bool mono = Type.GetType("Mono.Runtime") != null;
            var info = new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true,
            };
            info.EnvironmentVariables["ELLAVAN_AUDITCORE_DATA"] = DataFolder;
            return Process.Start(info);
        }

        /// <summary>
        /// Runs body in a new domain whose process file is the program's own .config (Mono reads a WCF service's
        /// behaviour and bindings there), with the data folder as "data"; returns body's text, or its error's.
        /// The domain is not unloaded: Mono's HTTP listener threads outlive a closed host and crash an unload.
        /// </summary>
        protected string InProgramDomain(string config, Func<string> body)
        {
            var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, config) };
            var domain = AppDomain.CreateDomain(config, null, setup);
            domain.SetData("data", DataFolder);
            domain.SetData("body", body);
            domain.DoCallBack(RunBody);
            return (string)domain.GetData("result");
        }

        private static void RunBody()
        {
            string result;
            try { result = ((Func<string>)AppDomain.CurrentDomain.GetData("body"))(); }
            catch (Exception e) { result = e.ToString(); }
            AppDomain.CurrentDomain.SetData("result", result);
        }
    }

    [Collection("AuditCoreData")]
    public class AuditCoreStoreTests : AuditCoreTestBase
    {
        [Fact]
        public void Store_RetrieveAndDeleteByPath()
        {
            var server = ConfigServerFactory.GetInstance();
            var node = ACNodeFactory.CreateNode(@"\EllavanAuditor\InstallIdentity");
            node.SetAttribute("Id", 42);
            server.Store(node, EnumStoreMode.ShapshotAsBaseAndStoreBindings);

            var stored = ConfigServerFactory.GetInstance().RetrieveByPath(@"\EllavanAuditor\InstallIdentity");
            Assert.Equal("InstallIdentity", stored.Name);
            Assert.Equal(42, stored.GetAttributeInt32("Id"));
            Assert.Single(server.RetrieveByParentPath(@"\EllavanAuditor"));

            server.DeleteByPath(@"\EllavanAuditor\InstallIdentity");
            Assert.Null(server.RetrieveByPathIfExists(@"\EllavanAuditor\InstallIdentity"));
            Assert.Throws<ConfigServerException>(() => server.RetrieveByPath(@"\EllavanAuditor\InstallIdentity"));
        }

        [Fact]
        public void Store_MergeKeepsWhatTheNodeLacks_ReplaceDropsIt()
        {
            var server = ConfigServerFactory.GetInstance();
            var node = ACNodeFactory.CreateNode(@"\Cache");
            node.AddChild("a").SetAttribute("v", "1");
            node.AddChild("b");
            node.SetAttribute("keep", true);
            server.Store(node, EnumStoreMode.CreateAll);

            var changed = server.RetrieveByPath(@"\Cache");
            changed.RemoveChild("a");
            changed.DeleteAttribute("keep");
            changed.SetAttribute("new", "x");
            server.Store(changed, EnumStoreMode.Update);
            var merged = server.RetrieveByPath(@"\Cache");
            Assert.Equal("1", merged.GetChildByName("a").GetAttributeString("v"));
            Assert.True(merged.GetAttributeBool("keep"));
            Assert.Equal("x", merged.GetAttributeString("new"));

            server.Store(changed, EnumStoreMode.Snapshot);
            var replaced = server.RetrieveByPath(@"\Cache");
            Assert.Null(replaced.CheckChildByName("a"));
            Assert.Null(replaced.CheckAttribute("keep"));
            Assert.NotNull(replaced.CheckChildByName("b"));
        }

        [Fact]
        public void Store_NodeOnlyLeavesChildren_MissingParentAndFailIfExistThrow()
        {
            var server = ConfigServerFactory.GetInstance();
            Assert.Throws<ConfigServerException>(() => server.Store(ACNodeFactory.CreateNode(@"\Missing\Node"), EnumStoreMode.Update));

            var node = ACNodeFactory.CreateNode(@"\Status");
            node.AddChild("item");
            server.Store(node, EnumStoreMode.Default);
            Assert.Throws<ConfigServerException>(() => server.Store(ACNodeFactory.CreateNode(@"\Status"), EnumStoreMode.FailIfExist));

            var attributesOnly = ACNodeFactory.CreateNode(@"\Status");
            attributesOnly.SetAttribute("State", "Ok");
            server.Store(attributesOnly, EnumStoreMode.UpdateAttributes | EnumStoreMode.Replace);
            var stored = server.RetrieveByPath(@"\Status");
            Assert.Equal("Ok", stored.GetAttributeString("State"));
            Assert.NotNull(stored.CheckChildByName("item"));
        }

        // A store is written beside store.dat and moved over it: the file a reader has open is never rewritten.
        [Fact]
        public void Store_LeavesTheOldStoreWholeToAReaderThatOpenedIt()
        {
            var server = ConfigServerFactory.GetInstance();
            server.Store(ACNodeFactory.CreateNode(@"\Old"), EnumStoreMode.CreatePath);
            string file = Path.Combine(DataFolder, "store.dat");
            byte[] old = File.ReadAllBytes(file);
            using (var reader = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                server.Store(ACNodeFactory.CreateNode(@"\New"), EnumStoreMode.CreatePath);
                var read = new MemoryStream();
                reader.CopyTo(read);
                Assert.Equal(old, read.ToArray());
            }
            Assert.NotNull(server.RetrieveByPathIfExists(@"\New"));
        }

        [Fact]
        public void Subscription_HearsOfAChangeMadeByAnotherProcess()
        {
            var heard = new List<ISubscribeModification>();
            var done = new ManualResetEventSlim();
            var manager = ConfigSubscriptionsMgrFactory.GetInstance();
            var subscription = manager.CreateSubscription(EnumSubscribeOptions.IncludeChildren, EnumNodeModifyContent.E_NODE_CREATION, @"\Watched",
                (s, initial, modifications) => { lock (heard) heard.AddRange(modifications); done.Set(); });
            subscription.Start();
            try
            {
                using (var probe = StartProbe("store", @"\Watched\Item", "Value", "from-probe"))
                    Assert.True(probe.WaitForExit(60000));
                Assert.True(done.Wait(30000));
                var created = Assert.Single(heard);
                Assert.Equal(@"\Watched\Item", created.Path);
                Assert.Equal(EnumNodeModifyContent.Created, created.ModifyMask);
                Assert.Equal("from-probe", created.ModifiedData.GetAttributeString("Value"));
            }
            finally
            {
                manager.RemoveSubscription(subscription);
            }
        }
    }
}
