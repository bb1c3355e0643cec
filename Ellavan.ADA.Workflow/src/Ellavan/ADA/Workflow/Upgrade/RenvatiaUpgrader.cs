/*
 * Decides whether one audited scope needs its repository upgraded and performs that upgrade. The
 * decision reads a version marker kept by ItemUpgradeDataManager in the scope's repository base
 * directory. UpgradeRequired also checks for snapshot files in the scope's legacy directory.
 * Upgrade updates store paths, dumps a report and then saves a new marker, so later runs see the
 * raised version and skip.
 */
using System;
using System.Diagnostics;
using System.IO;

using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Repository;

namespace Ellavan.ADA.Workflow.Upgrade
{
    public class RenvatiaUpgrader : IUpgrader
    {
        readonly Guid searchRootId;
        readonly ScopeCommonSettings itemSettings;
        readonly CommonSettings commonSettings;
        readonly AuditSystemCommonSettings auditSystemSettings;
        private readonly ItemUpgradeDataManager itemUpgradeDataManager;

        public RenvatiaUpgrader(ScopeCommonSettings itemSettings, CommonSettings commonSettings, AuditSystemCommonSettings auditSystemSettings)
        {
            this.auditSystemSettings = auditSystemSettings;
            this.itemSettings = itemSettings;
            this.commonSettings = commonSettings;
            this.itemUpgradeDataManager = CreateItemUpgradeDataManager(commonSettings.AuditArchive, itemSettings);
        }

        /// <summary>
        /// The marker threshold is 9, and a successful upgrade writes 9.5, which is above it. A
        /// loaded version of 8 therefore triggers an upgrade, while 9 or 9.5 skips it.
        /// </summary>
        private static readonly double upgradeToVerion10x = 9;
        private static readonly double upgradeToV10 = 9.5;

        public static bool UpgradeRequired(AuditArchiveSettings auditArchiveSettings, ScopeCommonSettings scopeSettings)
        {
            // The && short-circuits, so the legacy directory is scanned only when the version
            // marker is missing or below the threshold.
            return UpgradeHasToBePerformed(CreateItemUpgradeDataManager(auditArchiveSettings, scopeSettings)) &&
                   RequiresAgentUpgrade(auditArchiveSettings, scopeSettings);
        }
        
        private static bool RequiresAgentUpgrade(AuditArchiveSettings auditArchiveSettings, ScopeCommonSettings scopeSettings)
        {
            var path = RepositoryHelper.ConstructLegacyPath(auditArchiveSettings, scopeSettings.Name);

            if (Directory.Exists(path))
            {
                // The legacy directory counts only if it holds at least one file with the snapshot
                // extension; an empty or missing directory means no agent upgrade.
                var sqrzFiles = Directory.GetFiles(path, "*"+ADSnapshot.GetSnapshotFileExt());
                if (CollectionChecks.ArrayHasItems(sqrzFiles))
                    return true;
            }
            return false;
        }

        private static ItemUpgradeDataManager CreateItemUpgradeDataManager(AuditArchiveSettings auditArchiveSettings, ScopeCommonSettings scopeSettings)
        {
            return new ItemUpgradeDataManager(RepositoryFactory.CreateStaRepository(auditArchiveSettings, scopeSettings.Name, scopeSettings.Id).BaseDirectory);
        }

        private static bool UpgradeHasToBePerformed(ItemUpgradeDataManager itemUpgradeDataManager)
        {
            ItemUpgradeData iuData;
            // A marker that cannot be loaded is treated like an old version and leads to an
            // upgrade.
            if (itemUpgradeDataManager.TryLoad(out iuData))
            {
                if (iuData.Version >= upgradeToVerion10x)
                {
                    Trace.TraceInformation("Skipping upgrade...");
                    return false;
                }
            }
            else
            {
                Trace.TraceInformation("iuData file doesn't exist upgrade should be performed.");
            }

            return true;
        }

        public void Upgrade()
        {
            // Upgrade rechecks only the version marker, not the legacy snapshot files that
            // UpgradeRequired also looks at.
            if (!UpgradeHasToBePerformed(this.itemUpgradeDataManager))
                return;

            Trace.TraceInformation("Upgrade is required for the item='{0}'", itemSettings.Name);
            UpgradeAda();

            Trace.TraceInformation("Perform upgrade for the version 10 updating version upgrade versions for item='{0}'", itemSettings.Name);

            var itemUpgradeData = new ItemUpgradeData { Version = upgradeToV10 };
            // The marker is saved only after both upgrade steps return, so an exception in either
            // step leaves the old marker and the next run tries again.
            this.itemUpgradeDataManager.Save(itemUpgradeData);

            Trace.TraceInformation("Upgraded successfully for item='{0}'", itemSettings.Name);
        }

        void UpgradeAda()
        {
            // Store paths are updated before the report is dumped.
            var pdater = new StaPathUpdater(itemSettings, commonSettings, auditSystemSettings);
            pdater.Update();

            var dumper = new AdReportDumper(itemSettings, commonSettings, auditSystemSettings);
            dumper.DumpReport();
        }
    }
}
