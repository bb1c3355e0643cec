/*
 * Immutable bundle of the inputs a mail report is built from. MailSender reads the license fields
 * for the report's license node and takes the archive account, storage path, display name and mail
 * settings from ManagedObjectConfiguration. It enumerates Sessions to find the action log files
 * that feed both the counters and the change list.
 */
using System.Collections;
using System.Collections.Generic;
using Ellavan.UAVR.AuditArchive.Reader;
using Ellavan.UAVR.Common;
using Ellavan.UAVR.Common.Impersonation;
using Ellavan.UAVR.Common.Logs;
using Ellavan.UAVR.Common.Logs.Formatters;
using Ellavan.UAVR.Common.Logs.RunAs;
using Ellavan.UAVR.ConfigurationModel;
using Ellavan.UAVR.ServerLib.Configuration;
using Ellavan.UAVR.ServerLib.Licensing;
using Ellavan.UAVR.ConfigServer;
using Ellavan.Common.ComputerCollection;
using Ellavan.UAVR.Helpers.Task;
using Ellavan.UAVR.ServerLib.Db.Entities;
using Ellavan.UAVR.ServerLib.Helpers.Task;
using Ellavan.UAVR.ThreadManagement;
using UAVR.Common;
using Ellavan.UAVR.Configuration.Task;
using AuditArchiveAccessHelper = Ellavan.UAVR.AuditArchive.Helper.AuditArchiveAccessHelper;
using Impersonator = Ellavan.Common.Impersonation.Impersonator;
using ImpersonatorFactory = Ellavan.Common.Impersonation.ImpersonatorFactory;
using InstancesHelper = Ellavan.UAVR.ServerLib.Helpers.InstancesHelper;
using Ellavan.UAVR.ServerLib.Notifications;
using Ellavan.UAVR.Server.Interfaces;
using Ellavan.UAVR.Common.EventLog;
using Ellavan.UAVR.Common.Exceptions;
using Ellavan.UAVR.Helpers;
using System.IO.Compression;
using ImpersonatorFactory2 = Ellavan.UAVR.Common.Impersonation.ImpersonatorFactory;
using Ellavan.UAVR.Helpers.Db;

namespace UAVRServer.Tasks.Reporting
{
    public class MailReportData
    {
        public readonly LicenseInfo LicenseInfo;

        public readonly string VideoFilesBasePath;

        public readonly ManagedObjectDefinition ManagedObjectConfiguration;

        /// <summary>
        /// MailSender enumerates this sequence once per pass over the logs (counting, then building
        /// changes), so a lazily built sequence is evaluated again on each pass.
        /// </summary>
        public readonly IEnumerable<SessionInfo> Sessions;

        /// <summary>
        /// Stores the given references as they are, with no null checks, so a missing argument only
        /// shows up when MailSender dereferences it.
        /// </summary>
        public MailReportData(LicenseInfo licenseInfo,
            ManagedObjectDefinition moConfig, string videoPath, IEnumerable<SessionInfo> sessions)
        {
            LicenseInfo = licenseInfo;
            ManagedObjectConfiguration = moConfig;
            Sessions = sessions;
            VideoFilesBasePath = videoPath;
        }
    }
}
