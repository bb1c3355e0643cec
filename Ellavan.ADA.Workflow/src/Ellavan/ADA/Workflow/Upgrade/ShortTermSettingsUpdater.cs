/*
 * Refreshes one item's settings after the short-term upgrade, but only when the item's folder
 * exists under the archive path RepositoryHelper.ConstructStaPath builds. It first archives the
 * latest snapshot with SnapshotArchiver, then stores the last processed Exchange AAL position with
 * ShortTermAalSettingsUpdater.
 */
using System.Diagnostics;
using System.IO;
using Ellavan.ADA.Common.AAL;
using Ellavan.ADA.Common.AalFilters.Parameters;
using Ellavan.ADA.Common.Exchange2010;
using Ellavan.ADA.Exchange;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.GroupPolicy;
using Ellavan.Auditing;
using Ellavan.Auditing.AalFilters.Parameters;
using Ellavan.Auditing.Properties;
using Ellavan.Auditing.Sql;
using Ellavan.Auditing.Upgrade;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Reporting;
using Ellavan.Common.Services.Time;

namespace Ellavan.ADA.Workflow.Upgrade
{
    public class ShortTermSettingsUpdater
    {
        readonly AuditSystemCommonSettings _auditSystemSettings;
        readonly ScopeCommonSettings _itemSettings;
        readonly CommonSettings _commonSettings;

        public ShortTermSettingsUpdater(
            ScopeCommonSettings itemSettings, CommonSettings commonSettings,
            AuditSystemCommonSettings auditSystemSettings)
        {
            _auditSystemSettings = auditSystemSettings;
            _itemSettings = itemSettings;
            _commonSettings = commonSettings;
        }

        public void Update()
        {
            var archivePath = RepositoryHelper.ConstructStaPath(_commonSettings.AuditArchive);
            // The folder checked is the item-named folder under the constructed archive path; when
            // it is absent neither the snapshot nor the AAL step runs.
            var oldLocationName = RepositoryHelper.CreateRepositoryPath(archivePath, _itemSettings.Name);
            if (!Directory.Exists(oldLocationName))
            {
                 //Directory doesn't exists, nothing to migrate
                 Trace.TraceInformation(Resources.DataCollection_Files + oldLocationName + Resources.Doesnt_Exist);
                 return;
            }

            var snapshotArchiver = new SnapshotArchiver(_itemSettings, _commonSettings.AuditArchive, _auditSystemSettings);
            snapshotArchiver.ArchiveLatestSnapshot();
            var aalSettingsUpdater = new ShortTermAalSettingsUpdater(_itemSettings, _commonSettings.AuditArchive);

            aalSettingsUpdater.UpadteLastProcessedExchangeAal();
	    }
	}
}
