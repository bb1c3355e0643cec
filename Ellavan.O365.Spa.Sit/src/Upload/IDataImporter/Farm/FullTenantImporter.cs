/*
 * Sets up a tenant import for a full snapshot: it passes a full-import state switcher to the base
 * importer and builds the tenant-object and site-collection converters with their flag set to
 * false.
 */
using System;
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Upload.Importer.Farm;
using Ellavan.Common.SitLib.Utils;

namespace Ellavan.O365.Spa.Sit.Upload.Importer.Farm
{
    internal class FullTenantImporter : TenantImporter
    {
        public FullTenantImporter(string dataFolder, BulkDataManager dbManager, SnapshotRiskReader snapshotReader,
            DateTime startSnapshotTime, ICancellationToken token, ITraceLogger logger)
            : base(dataFolder, dbManager, new FullImportStateSwitcher(dataFolder, logger), snapshotReader, startSnapshotTime, token, logger)
        {
            // The incremental importer builds the same two converters with true; that flag is the
            // only difference in how they are created.
            TenantObjectCnvt = new TenantObjectsConverter(dataFolder, false, logger);
            ScObjectCnvt = new SiteCollectionConverter(dataFolder, false);
        }

    }
}
