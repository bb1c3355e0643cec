/*
 * Incremental variant of the farm item import. It stores the hidden-site-collection divisor and
 * the hidden-object maximum and passes them to each IncrementalFarmImporter it creates, which
 * hands them on to the state switcher.
 */
using Ellavan.Common.SitLib.Upload.Importer;
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Spa.Common;
using Ellavan.Spa.Sit.Snapshot.Reader;
using Ellavan.Spa.Sit.Upload.Importer.Farm;
using Ellavan.Common.SitLib.Utils;

namespace Ellavan.Spa.Sit.Upload.Importer {
    class IncrementalFarmItemSnapshotImport : FarmItemSnapshotImport {


        public IncrementalFarmItemSnapshotImport(int hiddenSiteCollectionsCountDivisor, int hiddenObjectsMaxCount, ICancellationToken ct, ITraceLogger trace, bool importRiskAssessmentData) : base(ct, trace, importRiskAssessmentData) {
            this.hiddenSiteCollectionsCountDivisor = hiddenSiteCollectionsCountDivisor;
            this.hiddenObjectsMaxCount = hiddenObjectsMaxCount;
        }

        protected override FarmImporter CreateFarmImporter(string uploadShortcut, BulkDataManager bulkDataManager, ISnapshotReader snapshotReader)
            => new IncrementalFarmImporter(uploadShortcut, bulkDataManager, snapshotReader, hiddenSiteCollectionsCountDivisor, hiddenObjectsMaxCount, ct, trace);

        /// <summary>
        /// Both limits are kept as given at construction. Nothing here checks them, so zero or
        /// negative values reach the state switcher unchanged.
        /// </summary>
        protected int hiddenSiteCollectionsCountDivisor;
        protected int hiddenObjectsMaxCount;
    }

}
