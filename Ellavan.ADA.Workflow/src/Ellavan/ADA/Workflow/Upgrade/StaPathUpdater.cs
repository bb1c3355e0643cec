/*
 * Moves one scope's short-term data from the folder given by the expanded ShortTermArchivePath to
 * the root built by RepositoryHelper.ConstructStaPath. Update returns when the scope's folder is
 * missing at the old root. Otherwise it runs ShortTermMigration and then
 * ShortTermNewNamesMigration on that same old folder, in that order. ConfigureStaPath instead
 * picks EntireShortTermMigration or CurrentShortTermMigration, depending on whether the expanded
 * short-term and main archive paths are equal.
 */
using System;
using System.Diagnostics;
using System.IO;
using Ellavan.ADA.Common.Repository;
using Ellavan.Auditing.Properties;
using Ellavan.Auditing.Upgrade;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.ADA.Workflow.Upgrade
{
    public class StaPathUpdater
    {
        readonly ScopeCommonSettings _scopeSettings;
        readonly CommonSettings _commonSettings;
        readonly AuditSystemCommonSettings _auditSystemSettings;

        public StaPathUpdater(
            ScopeCommonSettings scopeSettings,
            CommonSettings commonSettings,
            AuditSystemCommonSettings auditSystemSettings)
        {
            _scopeSettings = scopeSettings;
            _commonSettings = commonSettings;
            _auditSystemSettings = auditSystemSettings;
        }

        public void Update()
        {
            var oldStaPath = GetShortTermArchiveLocation(_commonSettings.AuditArchive);
            var newStaPath = RepositoryHelper.ConstructStaPath(_commonSettings.AuditArchive);
            // The old folder is named after the scope, under the expanded short-term root.
            var oldLocationName = RepositoryHelper.CreateRepositoryPath(oldStaPath, _scopeSettings.Name);
            if (!Directory.Exists(oldLocationName))
            {
                //Directory doesn't exists, nothing to migrate
                Trace.TraceInformation(Resources.DataCollection_Files + oldLocationName + Resources.Doesnt_Exist);
                return;
            }

            var storageMigrationAgent = new ShortTermMigration(oldStaPath, oldLocationName, newStaPath, _scopeSettings.Name);
            storageMigrationAgent.Migrate();

            {
                // Gets the same old folder, so it sees whatever ShortTermMigration left there.
                var newNamesMigrator = new ShortTermNewNamesMigration(oldLocationName, newStaPath, _scopeSettings, _auditSystemSettings);
                newNamesMigrator.Migrate();
            }
        }

        void ConfigureStaPath()
        {
            string oldStaPath = null, oldLocationName = null;

            string shortTermArchivePath = Environment.ExpandEnvironmentVariables(_commonSettings.AuditArchive.ShortTermArchivePath);
            string path = Environment.ExpandEnvironmentVariables(_commonSettings.AuditArchive.Path);
            oldStaPath = GetShortTermArchiveLocation(_commonSettings.AuditArchive);
            var newStaPath = RepositoryHelper.ConstructStaPath(_commonSettings.AuditArchive);
            oldLocationName = RepositoryHelper.CreateRepositoryPath(oldStaPath, _scopeSettings.Name);

            if (!Directory.Exists(oldLocationName))
            {
                //Directory doesn't exists, nothing to migrate
                Trace.TraceInformation(Resources.DataCollection_Files + oldLocationName + Resources.Doesnt_Exist);
                return;
            }

            // The comparison is ordinal and happens after environment variables are expanded.
            // Paths that differ only in letter case, or in a trailing separator, are treated as
            // different and take the entire-move branch.
            if (!shortTermArchivePath.Equals(path, StringComparison.Ordinal))
            {
                var storageMigrationAgent = new EntireShortTermMigration(oldStaPath, oldLocationName, newStaPath, _scopeSettings.Name);
                storageMigrationAgent.MoveShortTerm();
            }
            else
            {
                var storageMigrationAgent = new CurrentShortTermMigration(oldStaPath, oldLocationName, newStaPath, _scopeSettings.Name);
                storageMigrationAgent.CopyCurrentFiles();
            }
        }

        /// <summary>
        /// Only expands environment variables in ShortTermArchivePath; no other normalisation is
        /// applied.
        /// </summary>
        static string GetShortTermArchiveLocation(AuditArchiveSettings auditArchiveSettings)
        {
            string shortTermArchivePath = Environment.ExpandEnvironmentVariables(auditArchiveSettings.ShortTermArchivePath);
            return shortTermArchivePath;
        }
    }
}
