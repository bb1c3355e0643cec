/*
 * Imports one item's snapshot. Import opens a SnapshotRiskReader from the given policy and lets a
 * subclass build the TenantImporter. It then passes on the risk assessment flag and error handler,
 * runs the importer and disposes the reader.
 */
using System;
using Ellavan.Common.SitLib.Upload.Importer;
using Ellavan.Common.SitLib.Upload.Importer.Common;
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Spa.Common;
using Ellavan.O365.Spa.Sit.Upload.Importer.Farm;

namespace Ellavan.O365.Spa.Sit.Upload.Importer
{
    internal abstract class TenantItemSnapshotImport : IItemSnapshotImport<ICreationPolicy<SnapshotRiskReader>>
    {
        public TenantItemSnapshotImport(
            Ellavan.Common.SitLib.Utils.ICancellationToken token, Ellavan.Common.SitLib.Utils.ITraceLogger trace,
            DateTime snapshotTime, bool importRiskAssessmentData)
        {
            this.trace = trace;
            ct = token;
            ImportRiskAssessmentData = importRiskAssessmentData;
            this.snapshoTime = snapshotTime;
        }

        public void Import(string id, BulkDataManager data, ICreationPolicy<SnapshotRiskReader> reader, ImportErrorEventHandler ieeh)
        {
            // The reader is disposed when the block ends, including when the import throws, so it
            // must not outlive this call.
            using (var isrReader = reader.Create())
            {
                var tenbulk = CreateTenantImporter(id, data, isrReader);
                tenbulk.ImportRiskAssessmentData = ImportRiskAssessmentData;
                // Subscribed before Import so that errors raised during the run reach the caller's
                // handler.
                tenbulk.ImportErrorEvent += ieeh;
                tenbulk.Import();
            }
        }

        protected abstract TenantImporter CreateTenantImporter(
            string id, BulkDataManager dataManager, SnapshotRiskReader reader);

        /// <summary>
        /// Kept for subclasses, which hand them to the tenant importers they create.
        /// </summary>
        protected readonly Ellavan.Common.SitLib.Utils.ITraceLogger trace;
        protected readonly Ellavan.Common.SitLib.Utils.ICancellationToken ct;

        protected readonly bool ImportRiskAssessmentData;
        protected readonly DateTime snapshoTime;
    }
}
