/*
 * Creates the admin audit log collector and reader for a managed object. Both derive the same
 * repository folder through AdminAuditLogRepositoryPathManager from the managed object id and the
 * short-term archive path, so the reader sees what the collector writes. Creating a collector also
 * loads its settings, which may write a default settings file as a side effect.
 */
using Ellavan.ADA.ExchangeServer.AdminAuditLog;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Services;
using Ellavan.Common.Powershell;
using Ellavan.Common.Services.IO;
using System;

namespace Ellavan.O365.ExchangeAuditServices.AdminAuditLog
{
    public static class AdminAuditLogFactory
    {
        /// <summary>
        /// CreateAuditLogCollector passes TimeSpan.FromDays(30d) directly rather than reading this
        /// constant, so the two values are kept equal by hand.
        /// </summary>
        public const int RetentionDays = 30;

        public static AdminAuditLogCollector CreateAuditLogCollector(AccountInfo accountInfo, Guid moId, string shortTermArchivePath, IPowershellConnection connection, IEventBookmarkProvider bookmarkProvider)
        {
            Guid managedObjectId = moId;
            string archivePath = shortTermArchivePath;
            AccountInfo account = accountInfo;
            // Settings are loaded on every call through GetCollectorSettings, so edits to the
            // settings file take effect for the next collector created.
            AdminAuditLogCollector collector = new AdminAuditLogCollector(managedObjectId, archivePath, account, TimeSpan.FromDays(30d), GetCollectorSettings(moId, shortTermArchivePath), connection, bookmarkProvider);

            return collector;
        }

        internal static AdminAuditLogCollectorSettings GetCollectorSettings(Guid moGuid, string stArchivePath)
        {
            Guid managedObjectGuid = moGuid;
            string archivePath = stArchivePath;
            AdminAuditLogCollectorSettings settings = AdminAuditLogCollectorSettingsManager.GetSettings(managedObjectGuid, archivePath);
            return settings;
        }

        public static IObjectReader<AdminAuditLogEvent> CreateAuditLogReader(Guid managedObjectId, string shortTermArchivePath)
        {

            Guid moGuid = managedObjectId;
            string path = shortTermArchivePath;
            AdminAuditLogRepositoryPathManager adminAuditLogRepositoryPathManager = new AdminAuditLogRepositoryPathManager(moGuid, path);
            // The reader is bound to the folder path computed at this moment; it does not follow
            // later changes made by the mapper.
            AdminAuditLogRepositoryReader reader = new AdminAuditLogRepositoryReader(adminAuditLogRepositoryPathManager.GetRepositoryPath());
            return reader;
        }
    }
}
