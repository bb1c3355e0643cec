/*
 * Wraps an MsTeamsAuditLogRepositoryPathManager built from an archive path, a managed object id
 * and a naming handler, and derives per-object folders from its managed-object path. The four
 * $-prefixed getters create their folder on demand before returning it. GetDataPath and
 * GetLogsPath only build the path and leave creating it to the caller.
 */
using System;
using System.IO;
using Ellavan.Auditing.Workflow;
using Ellavan.O365.AzureAd.ManagementApi;

namespace Ellavan.O365.AzureAd
{
    public class RepositoryTeamsPathManager
    {
        /// <summary>
        /// Lost from the tree (TeamsLoggingManager, MsTeamsEndpointValidator): maps with the
        /// in-process naming handler.
        /// </summary>
        public RepositoryTeamsPathManager(string shortTermArchivePath, Guid managedObjectId)
            : this(shortTermArchivePath, managedObjectId, new AzureAdScopeNamingHandler(shortTermArchivePath))
        {
        }


        /// <summary>
        /// The only state, set once in the constructor; every getter delegates to it, so all paths
        /// share one archive root and object id.
        /// </summary>
        private readonly MsTeamsAuditLogRepositoryPathManager _pathManager;

        /// <summary>
        /// Takes an injectable naming handler; the two-argument constructor chains here with an
        /// AzureAdScopeNamingHandler built from the same archive path.
        /// </summary>
        public RepositoryTeamsPathManager(string shortTermArchivePath, Guid managedObjectId, ScopeNamingHandler namingHandler)
        {
            _pathManager = new MsTeamsAuditLogRepositoryPathManager(managedObjectId, shortTermArchivePath, namingHandler);
        }

        public string GetAuditLogPath()
        {
            return _pathManager.GetAuditLogPath();
        }

        public string GetBaseManagedObjectPath()
        {
            return _pathManager.GetManagedObjectPath();
        }

        public string GetPocketPath()
        {
            var path = Path.Combine(_pathManager.GetManagedObjectPath(), "$Pocket");
            // The path is recomputed and checked on every call, so a folder deleted between calls
            // is recreated the next time it is requested.
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            return path;
        }

        public string GetRawPocketPath()
        {
            var path = Path.Combine(_pathManager.GetManagedObjectPath(), "$RawPocket");
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            return path;
        }

        public string GetRealTimeStoragePath()
        {
            var path = Path.Combine(_pathManager.GetManagedObjectPath(), "$Storage");
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            return path;
        }

        public string GetSettingsPath()
        {
            var path = Path.Combine(_pathManager.GetManagedObjectPath(), "$Settings");
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            return path;
        }

        public string GetDataPath()
        {
            // Unlike the $-prefixed folders, this path is not created here and may not exist yet.
            return Path.Combine(GetBaseManagedObjectPath(), "Data");
        }

        public string GetLogsPath()
        {
            return Path.Combine(GetBaseManagedObjectPath(), "Logs");
        }


    }
}
