/*
 * Builds a farm importer for incremental uploads. It gives the base an
 * IncrementalImportStateSwitcher that carries the hidden-object limits, and it sets both
 * converters to incremental mode.
 */
using Ellavan.Common.CollectorStatistics;
using Ellavan.Common.Compression;
using Ellavan.Common.SitLib.Upload;
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Upload.DataBase.ConfRep;
using Ellavan.Common.SitLib.Upload.Importer.Common;
using Ellavan.Common.SitLib.Utils;
using Ellavan.Spa.Sit.Collect;
  
namespace Ellavan.Spa.Sit.Upload.Importer.Farm {
    class IncrementalFarmImporter : FarmImporter {
        
        /// <summary>
        /// The divisor and the max count go only to the state switcher; the importer itself keeps
        /// neither.
        /// </summary>
        public IncrementalFarmImporter(
            string uploadShortcut, BulkDataManager bulkDataManager, Ellavan.Spa.Sit.Snapshot.Reader.ISnapshotReader snapshotReader,
            int hiddenSiteCollectionsCountDivisor, int hiddenObjectsMaxCount, ICancellationToken ct, ITraceLogger trace)
            : base( uploadShortcut, bulkDataManager, new IncrementalImportStateSwitcher(uploadShortcut, hiddenSiteCollectionsCountDivisor, hiddenObjectsMaxCount, trace), snapshotReader, ct, trace) {

            this.foc = new FarmObjectsConverter(uploadShortcut, true, trace);
            // The true flag is the isIncremental value that SiteCollectionConverter passes to
            // ConfObjectConverter.MakeConfObject for each object it builds.
            this.scc = new SiteCollectionConverter(uploadShortcut, true);
        }
    }

}
