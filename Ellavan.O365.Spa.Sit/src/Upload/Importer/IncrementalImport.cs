/*
 * Sets up an incremental import of tenant snapshots, in the same way as the full import but with
 * an IncrementalImportConfiguration. Its HiddenSiteCollectionsCountDivisor and
 * HiddenObjectsMaxCount travel through IncrementalTenantItemSnapshotImport into every
 * IncrementalTenantImporter it creates, one per imported item. The task is adapted through
 * ImportTaskAdapter, and the bulk initiator, trace logger and token through AdapterFactory. Farm
 * import errors become exceptions from an ImportExceptionMaker and are raised as import error
 * events.
 */
using System;
using Ellavan.Common.SitLib.Upload.Importer;
using Ellavan.O365.Spa.Sit.Upload.DataBase;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Sit.Database.Bulk;
using Ellavan.Spa.Common.Sit.Deprecated.Common;
using Ellavan.Spa.Common.Sit.Upload;

namespace Ellavan.O365.Spa.Sit.Upload.Importer
{
    internal class IncrementalImport
        : Ellavan.Common.SitLib.Upload.Importer.IncrementalImport<ICreationPolicy<SnapshotRiskReader>>
    {
        /// <summary>
        /// The import configuration goes both to the base importer and, as two integers, to the
        /// tenant item import. The session date becomes the snapshot time of every tenant importer.
        /// </summary>
        public IncrementalImport(
            ImportSessionConfiguration sessionConfig,
            IncrementalImportConfiguration importConfig,
            DbConnectionConfiguration connectionConfig,
            ImportTask task,
            IBulkInitiator bulkInit,
            ITraceLogger trace,
            CancellationToken token)
                : base(sessionConfig, importConfig, connectionConfig, new ImportTaskAdapter(task, task.DrillDownSetList),
                    AdapterFactory.Create(bulkInit), new IncrementalTenantItemSnapshotImport(
                    importConfig.HiddenSiteCollectionsCountDivisor, importConfig.HiddenObjectsMaxCount,
                    AdapterFactory.Create(token), AdapterFactory.Create(trace), sessionConfig.SessionDateTime,
                    task.IsRiskAssessmentEnabled), SpoAclForeignKeyInfo.Info, AdapterFactory.Create(trace),
                    AdapterFactory.Create(token))
        {
            maker = new ImportExceptionMaker(sessionConfig);
        }

        /// <summary>
        /// Same error path as the full import: the id and level are kept and the maker supplies the
        /// exception.
        /// </summary>
        protected override void OnFarmImportErrors(object o, string id, SeverityLevel level, Exception ex) =>
            RaiseImportErrorEvent(id, level, maker.CreateException(o, id, level, ex));

        protected IImportExceptionMaker maker;
    }

    internal class IncrementalTenantItemSnapshotImport : TenantItemSnapshotImport
    {
        public IncrementalTenantItemSnapshotImport(
            int hsccd, int homc, Ellavan.Common.SitLib.Utils.ICancellationToken token,
            Ellavan.Common.SitLib.Utils.ITraceLogger trace, DateTime snapshotTime, bool importRiskAssessmentData)
                : base(token, trace, snapshotTime, importRiskAssessmentData)
        {
            // hsccd and homc are stored unchanged, with no range check here.
            hiddenSiteCollectionsCountDivisor = hsccd;
            hiddenObjectsMaxCount = homc;
        }

        protected override Ellavan.O365.Spa.Sit.Upload.Importer.Farm.TenantImporter CreateTenantImporter(
            string id, Ellavan.Common.SitLib.Upload.DataBase.BulkDataManager dataManager, SnapshotRiskReader reader)
            => new Ellavan.O365.Spa.Sit.Upload.Importer.Farm.IncrementalTenantImporter(
                id, dataManager, reader, hiddenSiteCollectionsCountDivisor, hiddenObjectsMaxCount,
                snapshoTime, ct, trace);

        protected int hiddenSiteCollectionsCountDivisor;
        protected int hiddenObjectsMaxCount;
    }
}
