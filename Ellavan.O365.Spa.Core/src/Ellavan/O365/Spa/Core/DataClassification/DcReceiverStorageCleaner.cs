/*
 * Deletes per-item Data Classification storage folders left behind for monitored objects that are
 * no longer configured for this product. Clean reads the configuration tree and collects the GUIDs
 * of managed objects that have an audited-systems entry for the current product. Only after that
 * does it walk four storage roots (SP and SIT, IXDEVO and SQLite temp), deleting each subfolder
 * whose name is a GUID not in that set. Because the ID set is complete before any deletion starts,
 * a failure while reading configuration ends the run without touching disk.
 */
namespace Ellavan.O365.Spa.Core.DataClassification
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using global::Common.Logging;
    using Ellavan.Spa.Common;
    using Ellavan.Spa.Common.Core;
    using Ellavan.Spa.Common.Core.Configurations.Nodes;
    using Ellavan.O365.Spa.Core.Configurations.Interfaces.Nodes;

    public class DcReceiverStorageCleaner
    {
        private static readonly ILog logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Removes all stored Data Classification IXDEVO data for monitored items
        /// that are no longer configured on the 'Managed Objects' settings page.
        /// </summary>
        public static void Clean()
        {
            logger.InfoFormat("Started.");
            // Any exception from configuration reading or folder scanning is logged as a warning
            // and swallowed, so callers never see a failure from a cleanup pass.
            try
            {
                Clean_SyncTransaction();
            }
            catch (Exception exc)
            {
                logger.Warn(exc);
            }

            logger.InfoFormat("Finished.");
        }

        private static void Clean_SyncTransaction()
        {
            // Both nodes stay open for the whole pass, and the ID set is fully built from them
            // before the stale-storage deletion runs.
            using (RootNode rootNode = new RootNode(Ellavan.AuditCore.ConfigServerFactory.GetInstance()))
            using (var cn = rootNode.GetConfigurationNode())
            {
                var objectIds = GetManagedObjectIds(new ConfigurationRootNode2(cn, false));

                DeleteStaleDataClassificationSitStorage(objectIds);
            }
        }

        /// <summary>
        /// Gets all monitored object ids that have audited systems configured for the current product
        /// </summary>
        private static HashSet<Guid> GetManagedObjectIds(IConfigurationRootNode rn)
        {
            Throw.IfNull(rn, nameof(rn));
            HashSet<Guid> hm = new HashSet<Guid>();
            foreach (var item in rn.GetManagedObjectNodes())
            {
                // NB: Selecting only managed objects that have configured audited systems for this product
                using (var currentSystem = item.CheckChildByName(AuditedSystems.Name)?.CheckChildByName(ProductInfo.Get().AuditSystemId.ToString()))
                {
                    if (currentSystem != null)
                    {
                        using (var id = new ManagedObjectNode2(item, false))
                        {
                            // ManagedObjectName must parse as a GUID; otherwise the constructor
                            // throws, the run stops and Clean logs the warning.
                            hm.Add(new Guid(id.ManagedObjectName));
                        }
                    }
                }
            }

            return hm;
        }

        private static void DeleteStaleDataClassificationSitStorage(HashSet<Guid> existingItemIds)
        {
            var ixdevoStoragePath = ProductConfigurationHelper.GetIxdevoStoragePath(ProductInfo.Get());
            var sqlTempPath = ProductConfigurationHelper.GetSQLiteTempPath(ProductInfo.Get());
            var sitIxdevoStoragePath = ProductConfigurationHelper.GetSitIxdevoStoragePath(ProductInfo.Get());
            var sitSqlLiteTempPath = ProductConfigurationHelper.GetSitSQLLiteTempPath(ProductInfo.Get());

            // Each root is optional and handled on its own; a missing root is skipped and the
            // others are still cleaned.
            if (Directory.Exists(ixdevoStoragePath))
            {
                var ixdevoDirectories = Directory.GetDirectories(ixdevoStoragePath);
                ClearDirs(existingItemIds, ixdevoDirectories, "SP IXDEVO: Removing stale data ");
            }

            if (Directory.Exists(sqlTempPath))
            {
                var sqlLiteTempDirectories = Directory.GetDirectories(sqlTempPath);
                ClearDirs(existingItemIds, sqlLiteTempDirectories, "SP SQL: Removing stale data ");
            }

            if (Directory.Exists(sitIxdevoStoragePath))
            {
                var ixdevoDirectories = Directory.GetDirectories(sitIxdevoStoragePath);
                ClearDirs(existingItemIds, ixdevoDirectories, "SIT IXDEVO: Removing stale data ");
            }

            if (Directory.Exists(sitSqlLiteTempPath))
            {
                var sqlLiteTempDirectories = Directory.GetDirectories(sitSqlLiteTempPath);
                ClearDirs(existingItemIds, sqlLiteTempDirectories, "SIT SQL: Removing stale data ");
            }
        }

        private static void ClearDirs(HashSet<Guid> existingItemIds, string[] sqlLiteTempDirectories, string comment)
        {
            foreach (var dirPath in sqlLiteTempDirectories)
            {
                // Folders whose name is not a GUID are never touched. With an empty configured
                // set, every GUID-named folder is removed; e.g. with set {A}, folders A, B and
                // 'logs' leave only A and 'logs'.
                if (Guid.TryParse(new DirectoryInfo(dirPath).Name, out var guid) &&
                    !existingItemIds.Contains(guid))
                {
                    if (DeleteDirectory(dirPath))
                    {
                        logger.Info(comment + guid.ToString());
                    }
                }
            }
        }

        private static bool DeleteDirectory(string path)
        {
            // Returns true only when the folder existed and the recursive delete completed; a
            // folder already gone or a delete that throws yields false, so ClearDirs logs nothing
            // for it and moves on.
            try
            {
                if (Directory.Exists(path))
                {
                    FileUtils.DeleteDirectory(path, true);
                    return true;
                }
            }
            catch (Exception ex)
            {
                logger.Warn(ex);
            }

            return false;
        }

    }
}
