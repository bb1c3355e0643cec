/*
 * Sets up a tenant import for an incremental snapshot: it passes the original and current session
 * ids to its state switcher and builds both converters with their flag set to true.
 */
using System;
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Upload.Importer.Farm;
using Ellavan.Common.SitLib.Utils;

namespace Ellavan.O365.Spa.Sit.Upload.Importer.Farm
{
    internal class IncrementalTenantImporter : TenantImporter
    {
        public IncrementalTenantImporter(string dataFolder, BulkDataManager dbManager,
            SnapshotRiskReader snapshotReader, int originalSessionId, int currentSessionId,
            DateTime startSnapshotTime, ICancellationToken token, ITraceLogger logger)
            : base(dataFolder, dbManager, new IncrementalImportStateSwitcher(dataFolder, originalSessionId, currentSessionId, logger),
                snapshotReader, startSnapshotTime, token, logger)
        {
            // The switcher passed to the base resolves to this namespace's
            // IncrementalImportStateSwitcher rather than the library class of the same name,
            // because C# prefers the enclosing namespace over using directives.
            TenantObjectCnvt = new TenantObjectsConverter(dataFolder, true, logger);
            ScObjectCnvt = new SiteCollectionConverter(dataFolder, true);
        }
    }
}
