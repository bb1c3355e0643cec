/*
 * Sets up a full import of tenant snapshots. FullImport adapts the caller's task, bulk initiator,
 * trace logger and cancellation token to the shared base importer. It also hands the base a
 * FullTenantItemSnapshotImport, which builds a FullTenantImporter over each imported item's
 * SnapshotRiskReader. Farm import errors are turned into exceptions by an ImportExceptionMaker and
 * raised as import error events.
 */
using System;
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Upload.Importer;
using Ellavan.O365.Spa.Sit.Upload.DataBase;
using Ellavan.O365.Spa.Sit.Upload.Importer.Farm;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Sit.Database.Bulk;
using Ellavan.Spa.Common.Sit.Deprecated.Common;
using Ellavan.Spa.Common.Sit.Upload;

namespace Ellavan.O365.Spa.Sit.Upload.Importer
{
    internal class FullImport
        : Ellavan.Common.SitLib.Upload.Importer.FullImport<ICreationPolicy<SnapshotRiskReader>>
    {
        /// <summary>
        /// Lost from the file; written after IncrementalImport's: the same session, task, bulk and
        /// tenant importer wiring, for a full import.
        /// </summary>
        public FullImport(
            ImportSessionConfiguration sessionConfig,
            DbConnectionConfiguration connectionConfig,
            ImportTask task,
            IBulkInitiator bulkInit,
            ITraceLogger trace,
            CancellationToken token)
                : base(sessionConfig, connectionConfig, new ImportTaskAdapter(task, task.DrillDownSetList),
                    AdapterFactory.Create(bulkInit), new FullTenantItemSnapshotImport(
                    AdapterFactory.Create(token), AdapterFactory.Create(trace), sessionConfig.SessionDateTime,
                    task.IsRiskAssessmentEnabled), SpoAclForeignKeyInfo.Info, AdapterFactory.Create(trace),
                    AdapterFactory.Create(token))
        {
            // Built from the same session configuration that the base receives, and
            // OnFarmImportErrors depends on it.
            maker = new ImportExceptionMaker(sessionConfig);
        }

        /// <summary>
        /// Keeps the id and severity level from the farm error and raises the exception that the
        /// maker builds from the sender, id, level and original exception.
        /// </summary>
        protected override void OnFarmImportErrors(object o, string id, SeverityLevel level, Exception ex)
            => RaiseImportErrorEvent(id, level, maker.CreateException(o, id, level, ex));

        protected IImportExceptionMaker maker;
    }

    internal class FullTenantItemSnapshotImport : TenantItemSnapshotImport
    {
        // Lost from the file; written after IncrementalTenantItemSnapshotImport's.
        public FullTenantItemSnapshotImport(
            Ellavan.Common.SitLib.Utils.ICancellationToken token, Ellavan.Common.SitLib.Utils.ITraceLogger trace,
            DateTime snapshotTime, bool importRiskAssessmentData)
                : base(token, trace, snapshotTime, importRiskAssessmentData)
        {
        }

        /// <summary>
        /// Called once per Import call in TenantItemSnapshotImport, so each item gets its own
        /// importer, sharing this instance's snapshot time, cancellation token and trace logger.
        /// </summary>
        protected override TenantImporter CreateTenantImporter(
            string id, BulkDataManager dataManager, SnapshotRiskReader reader)
            => new FullTenantImporter(id, dataManager, reader, snapshoTime, ct, trace);
    }
}
