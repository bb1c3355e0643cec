using System;
using System.Collections.Generic;
using System.Threading;
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Upload.Importer;
using Ellavan.Common.SitLib.Utils;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Snapshot upload import (Ellavan.Common.SitLib.Upload): each item of the import task is handed to
    /// the item importer; a failing item is reported and the others still go in; when every item
    /// fails the whole session fails.
    /// </summary>
    public class P162SitLibUploadTests
    {
        private sealed class Token : ICancellationToken
        {
            private readonly ManualResetEvent handle = new ManualResetEvent(false);
            public bool IsCancellationRequested => handle.WaitOne(0);
            public WaitHandle WaitHandle => handle;
            public void Cancel() => handle.Set();
            public void ThrowIfCancellationRequested() { if (IsCancellationRequested) throw new OperationCanceledException(); }
        }

        private sealed class Trace : ITraceLogger
        {
            public void TraceError(string message) { }
            public void TraceError(string format, params object[] arguments) { }
            public void TraceWarning(string message) { }
            public void TraceWarning(string format, params object[] arguments) { }
            public void TraceInformation(string message) { }
            public void TraceInformation(string format, params object[] arguments) { }
            public void TraceVerbose(string message) { }
            public void TraceVerbose(string format, params object[] arguments) { }
        }

        /// <summary>Item importer whose snapshot says whether the item fails.</summary>
        private sealed class ItemImport : IItemSnapshotImport<bool>
        {
            public readonly List<string> Imported = new List<string>();
            public void Import(string id, BulkDataManager bdm, bool fails, ImportErrorEventHandler ieeh)
            {
                if (fails) throw new InvalidOperationException(id);
                Imported.Add(id);
            }
        }

        private sealed class SessionImport : CommonImport<bool>
        {
            public SessionImport(ImportSessionConfiguration isc, ImportTask<bool> it, ItemImport items, ICancellationToken ct)
                : base(isc, new DbConnectionConfiguration(), it, null, items, null, new Trace(), ct) { }
            public override void Import() => InternalImport(null, null);
            protected override void OnFarmImportErrors(object sender, string mpItemName, SeverityLevel severity, Exception ex) { }
        }

        private static (SessionImport, ItemImport, List<string>) Create(bool zeroSession, ICancellationToken ct, params (string, bool)[] items)
        {
            var task = new ImportTask<bool>();
            foreach (var (name, fails) in items) task.ImportList.Add(name, fails);
            var isc = new ImportSessionConfiguration { IsZeroSession = zeroSession, MonitoringPlanName = "plan", SessionDateTime = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc) };
            var itemImport = new ItemImport();
            var import = new SessionImport(isc, task, itemImport, ct);
            var failed = new List<string>();
            import.ImportErrorEvent += (s, name, severity, ex) => { Assert.Equal(SeverityLevel.Error, severity); failed.Add(name); };
            return (import, itemImport, failed);
        }

        [Fact]
        public void FailingItemIsReportedAndTheOthersAreImported()
        {
            var (import, items, failed) = Create(true, new Token(), ("a", false), ("b", true), ("c", false));
            import.Import();
            Assert.Equal(new[] { "a", "c" }, items.Imported);
            Assert.Equal(new[] { "b" }, failed);
        }

        [Fact]
        public void SessionFailsWhenEveryItemFails()
        {
            var (latest, _, _) = Create(true, new Token(), ("a", true));
            Assert.Null(Assert.Throws<SitSessionImportFailureException>(() => latest.Import()).HistoricalSessionTime);

            var (historical, _, failed) = Create(false, new Token(), ("a", true), ("b", true));
            var ex = Assert.Throws<SitSessionImportFailureException>(() => historical.Import());
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc), ex.HistoricalSessionTime);
            Assert.Equal(new[] { "a", "b" }, failed);
        }

        [Fact]
        public void CancelledImportStopsBeforeTheNextItem()
        {
            var token = new Token();
            var (import, items, _) = Create(true, token, ("a", false));
            token.Cancel();
            Assert.Throws<OperationCanceledException>(() => import.Import());
            Assert.Empty(items.Imported);
        }
    }
}
