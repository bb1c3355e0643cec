using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using SCMLib.AsyncTcpClient;
using SCMLib.DatabaseManagement;
using SCMLib.Streams.Util;
using SCMLib.Streams.Util.Filters;
using SCMLib.Streams.Util.Readers;
using SCMLib.Streams.Util.Writers;
using Xunit;

namespace Security.Tests
{
    public class P165SCMLibTests
    {
        sealed class DropShort : SimpleFilter<string>
        {
            sealed class Core : IFilterCore { public bool Filter(string t) => t.Length > 1; }
            protected override IFilterCore CreateFilterCore() => new Core();
        }

        sealed class Twice : AlteringFilter2<string>
        {
            sealed class Core : FilterCore { public override IEnumerable<string> Mangle(string t) => new[] { t, t + "'" }; }
            protected override FilterCore CreateFilterCore() => new Core();
        }

        sealed class Dedup : FilterWithHashedBuffer<string, int>
        {
            sealed class Core : FilterCore
            {
                public Core(int size) : base(size, null) { }
                public override void Put(string t) { if (!Buffer.Contains(t)) Buffer.Push(t, 0); }
            }
            public Dedup(int size) : base(size) { }
            protected override FilterCore CreateFilterCore() => new Core(BufferSize);
        }

        [DataContract]
        public class Rec
        {
            [DataMember] public string Name;
            [DataMember] public DateTime When;
        }

        static List<string> ReadAll(IInputProvider<string> provider)
        {
            var list = new List<string>();
            using (var input = provider.CreateInput())
                for (var s = input.Read(); s != null; s = input.Read()) list.Add(s);
            return list;
        }

        [Fact]
        public void ConveyerMerger_MergesSortedInputsWithComparerAndKeepsDuplicates()
        {
            var desc = Comparer<string>.Create((a, b) => string.CompareOrdinal(b, a));
            var merger = new ConveyerMerger<string>(new List<IInputProvider<string>> {
                new ReaderToConveyer<string>(new[] { "e", "c", "a" }),
                new ReaderToConveyer<string>(new[] { "d", "c" }) }, desc);
            Assert.Equal(new[] { "e", "d", "c", "c", "a" }, ReadAll(merger));
        }

        [Fact]
        public void FilterChain_AppliesFiltersInSameOrderOnReadAndWrite()
        {
            var chain = new FilterChain<string>(new List<IFilter<string>> { new DropShort(), new Twice() });
            var source = new[] { "ab", "c", "de" };
            var read = ReadAll(chain.CreateInputProvider(new ReaderToConveyer<string>(source)));
            var written = new List<string>();
            var output = chain.CreateOutputConveyer(new CollectionOutput<string>(written));
            foreach (var s in source) output.Write(s);
            output.Flush();
            Assert.Equal(new[] { "ab", "ab'", "de", "de'" }, read);
            Assert.Equal(read, written);
        }

        [Fact]
        public void FilterWithHashedBuffer_OutputHoldsItemsUntilFlushAndDropsRepeatsInWindow()
        {
            var written = new List<string>();
            var output = new Dedup(2).CreateOutputConveyer(new CollectionOutput<string>(written));
            foreach (var s in new[] { "a", "a", "b", "c", "a" }) output.Write(s);
            Assert.Equal(new[] { "a", "b" }, written);
            output.Flush();
            Assert.Equal(new[] { "a", "b", "c", "a" }, written);
            Assert.Equal(new[] { "a", "b", "c", "a" }, ReadAll(new Dedup(2).CreateInputProvider(new ReaderToConveyer<string>(new[] { "a", "a", "b", "c", "a" }))));
        }

        [Fact]
        public void HashedBuffer_PushEvictsOldestAndSetRefusesWhenFull()
        {
            var buffer = new HashedBuffer<string, int>(2);
            buffer.Push("a", 1);
            buffer.Push("b", 2);
            buffer.Push("a", 3);
            buffer.Push("c", 4);
            Assert.Equal("b", buffer.First);
            Assert.Equal("c", buffer.GetKeyAt(1));
            Assert.Throws<ArgumentException>(() => buffer.Set("d", 5));
            buffer.Remove("b");
            Assert.Equal("c", buffer.First);
            Assert.Equal("c", buffer.Last);
        }

        [Fact]
        public void BinarySerializer_RoundTripsOneRecordThenReportsEndOfStream()
        {
            var serializer = new BinarySerializer<Rec>();
            var when = new DateTime(2020, 3, 4, 5, 6, 7, DateTimeKind.Utc).AddTicks(1234567);
            var stream = new MemoryStream(serializer.ToByteArray(new Rec { Name = "n", When = when }));
            var back = new List<Rec>(serializer.ReadFromStream(stream));
            Assert.Single(back);
            Assert.Equal("n", back[0].Name);
            Assert.Equal(when, back[0].When.ToUniversalTime());
            Assert.Empty(serializer.ReadFromStream(stream));
        }

        [Fact]
        public void ScEvent_CloneCopiesDetailsAndSubjectsIndependently()
        {
            var ev = new ScEvent { ChangeType = ChangeType.ctModify, ObjectPath = "p" };
            ev.Details.Add(new PropertyChange { Name = "x", OldValue = "1", NewValue = "2" });
            ev.WhoData.Add(new SubjectData("dom\\u", DateTime.UtcNow));
            var copy = (ScEvent)ev.Clone();
            ((PropertyChange)System.Linq.Enumerable.First(copy.Details)).NewValue = "3";
            System.Linq.Enumerable.First(copy.WhoData).Who = "other";
            Assert.Equal(ev.SubjectCorrelationId, copy.SubjectCorrelationId);
            Assert.Equal("2", ((PropertyChange)System.Linq.Enumerable.First(ev.Details)).NewValue);
            Assert.Equal("dom\\u", System.Linq.Enumerable.First(ev.WhoData).Who);
            Assert.Equal("Name: x" + Environment.NewLine + "Old value: 1" + Environment.NewLine + "New value: NULL",
                new PropertyChange { Name = "x", OldValue = "1" }.ToString());
        }

        [Fact]
        public void ScObject_CloneCopiesEachPropertyIntoItsOwnList()
        {
            var source = new ScObject { ObjectType = "Service", ObjectPath = "Spooler" };
            source.Details.Add(new ScObjectProperty { Name = "Start", InternalName = "StartMode", Value = "Auto" });
            var copy = (ScObject)source.Clone();
            var property = Assert.Single(copy.Details);
            Assert.NotSame(Assert.Single(source.Details), property);
            Assert.Equal(new[] { "Start", "StartMode", "Auto" }, new[] { property.Name, property.InternalName, property.Value });
        }

        [Fact]
        public void AggregateException_MessageShowsThreeInnerMessagesAndMarksTheRest()
        {
            var ex = new SCMLib.AggregateException("top", new Exception("1"), new Exception("2"), new Exception("3"), new Exception("4"));
            var nl = Environment.NewLine;
            Assert.Equal("top" + nl + "1" + nl + "2" + nl + "3" + nl + "+ more exceptions" + nl, ex.Message);
            Assert.Equal(4, ex.InnerExceptions.Count);
        }

        [Fact]
        public void AsyncTcpClientMultiFamily_ConnectsToListeningLoopbackPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var port = ((IPEndPoint)listener.LocalEndpoint).Port;
                var client = new AsyncTcpClientMultiFamily();
                var ar = client.BeginConnect(new[] { IPAddress.Loopback }, port, null, null);
                Assert.True(ar.AsyncWaitHandle.WaitOne(30000));
                client.EndConnect(ar);
                using (var server = listener.AcceptTcpClient())
                {
                    client.GetStream().Write(new byte[] { 42 }, 0, 1);
                    Assert.Equal(42, server.GetStream().ReadByte());
                }
                client.Close();
            }
            finally { listener.Stop(); }
        }

        [Fact]
        public void AsyncTcpClientMultiFamily_RefusedConnectThrowsTheSocketError()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var client = new AsyncTcpClientMultiFamily();
            var ar = client.BeginConnect(IPAddress.Loopback, port, null, null);
            Assert.True(ar.AsyncWaitHandle.WaitOne(30000));
            Assert.Throws<SocketException>(() => client.EndConnect(ar));
            Assert.Throws<InvalidOperationException>(() => client.GetStream());
        }
    }

    /// <summary>The Windows Server change reporter's licence, read from its counter in the store.</summary>
    [Collection("AuditCoreData")]
    public class P165SCMLibLicenceTests : AuditCoreTestBase
    {
        [Theory]
        [InlineData("Freeware", false)]
        [InlineData("Enterprise", true)]
        public void OnlyAnEnterpriseCounterIsAFullLicence(string type, bool full)
        {
            var counter = Ellavan.AuditCore.ACNodeFactory.CreateNode(@"\LicenseCounters\EllaVanAuditor");
            counter.SetAttribute("Type", type);
            counter.SetAttribute("DataSource", Guid.NewGuid().ToString());
            counter.SetAttribute("ExpirationDate", EllaVan.CommonHelper.IsoDateTimeParser.ToString(DateTime.Now.AddYears(1)));
            Ellavan.AuditCore.ConfigServerFactory.GetInstance().Store(counter, Ellavan.AuditCore.EnumStoreMode.CreateAll);

            Assert.Equal(full, sessioninterfaces.FullVersionChecker.MBProividerFullVersion(sessioninterfaces.eSessionProvider.EllaVanAuditor));
            Assert.Equal(full, new SCMLib.ProductLicense(SCMLib.EditionType.EllaVanAuditor).CheckLicense());
        }
    }
}
