/*
 * Joins a snapshot reader with a drill-down set lookup. SnapshotRiskReader forwards the common and
 * site collection readers to the wrapped ISnapshotReader, answers GetDrillDownSet from a function,
 * and disposes the wrapped reader. SnapshotRiskReaderCreationPolicy opens the inner reader through
 * another policy and derives the drill-down function from that same reader.
 */
using System;
using System.Collections.Generic;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.DrillDown;
using Ellavan.O365.Spa.Sit.Snapshot.Reader;
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Upload.Importer
{
    internal class SnapshotRiskReader : ISnapshotReader, IDisposable
    {
        public SnapshotRiskReader(ISnapshotReader reader, Func<int, IEnumerable<DrillDownSet>> ddsetReader)
        {
            isr = reader;
            this.ddsetReader = ddsetReader;
        }

        /// <summary>
        /// Calls the function on every request; nothing is cached here.
        /// </summary>
        public IEnumerable<DrillDownSet> GetDrillDownSet(int siteNameOffset) => ddsetReader(siteNameOffset);

        public ICommonReader GetCommonSnapshotReader() => isr.GetCommonSnapshotReader();

        public ISiteCollectionReader GetSiteCollectionSnapshotReader(int id) => isr.GetSiteCollectionSnapshotReader(id);

        /// <summary>
        /// Disposes the inner reader only when called with true, and at most once; later calls do
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing) isr.Dispose();
                isDisposed = true;
            }
        }

        public void Dispose() => Dispose(true);

        protected readonly ISnapshotReader isr;
        bool isDisposed;

        protected readonly Func<int, IEnumerable<DrillDownSet>> ddsetReader;
    }

    internal class SnapshotRiskReaderCreationPolicy : ICreationPolicy<SnapshotRiskReader>
    {
        public SnapshotRiskReaderCreationPolicy(
            ICreationPolicy<ISnapshotReader> isreader, Func<ISnapshotReader, Func<int, IEnumerable<DrillDownSet>>> ddsetProvider)
        {
            icpIsr = isreader;
            this.ddsetProvider = ddsetProvider;
        }

        public SnapshotRiskReader Create()
        {
            ISnapshotReader isr = null;

            try
            {
                // If the provider throws after the inner reader opens, the catch disposes the
                // reader and rethrows. If Create itself throws, isr stays null and nothing is
                // disposed. On success the new SnapshotRiskReader owns the inner reader.
                isr = icpIsr.Create();
                return new SnapshotRiskReader(isr, ddsetProvider(isr));
            }
            catch (Exception)
            {
                isr?.Dispose();
                throw;
            }
        }

        protected readonly ICreationPolicy<ISnapshotReader> icpIsr;
        protected readonly Func<ISnapshotReader, Func<int, IEnumerable<DrillDownSet>>> ddsetProvider;
    }
}
