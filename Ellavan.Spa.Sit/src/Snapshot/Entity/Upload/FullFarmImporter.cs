/*
 * Builds a farm importer for full uploads by giving the base a FullImportStateSwitcher and setting
 * both converters to non-incremental mode. It differs from IncrementalFarmImporter only in these
 * choices and in taking no hidden-object limits.
 */
using Ellavan.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.Common.Compression;
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Upload.DataBase.ConfRep;
using Ellavan.Common.SitLib.Upload.Importer.Common;
using Ellavan.Common.SitLib.Upload.Importer.Farm;
using Ellavan.Spa.Sit.Collect;
using Ellavan.Common.SitLib.Utils;
using Ellavan.Spa.Sit.Snapshot.Reader;

namespace Ellavan.Spa.Sit.Upload.Importer.Farm {
    class FullFarmImporter : FarmImporter {
        public FullFarmImporter (string uploadShortcut, BulkDataManager bulkDataManager,
                                    ISnapshotReader snapshotReader, ICancellationToken ct, ITraceLogger trace ) : base
                                        ( uploadShortcut, bulkDataManager, new FullImportStateSwitcher (uploadShortcut, trace),  snapshotReader, ct, trace) {
            this.foc = new FarmObjectsConverter ( uploadShortcut, false, trace );
            // False is the isIncremental flag, which goes to MakeConfObject for every site
            // collection object this converter creates.
            this.scc = new SiteCollectionConverter ( uploadShortcut, false );

        }
    }
}
