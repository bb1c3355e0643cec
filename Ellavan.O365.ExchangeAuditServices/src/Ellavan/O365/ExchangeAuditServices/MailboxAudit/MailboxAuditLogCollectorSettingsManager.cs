/*
 * Resolves a managed object's mailbox audit settings in three steps: its own folder, then the
 * shared module folder, then defaults built from the caller's arguments. Whichever source is used,
 * the name, Guid and archive path always come from the arguments, not from the file.
 */
using System;
using System.Diagnostics;
using Ellavan.Auditing.Services;

namespace Ellavan.O365.ExchangeAuditServices.MailboxAudit
{
    public class MailboxAuditLogCollectorSettingsManager
    {
        public static MailboxAuditLogCollectorSettings GetSettings(Guid moGuid, string moName, int maxEvents, bool extLogging, string stArchivePath)
        {
            MailboxAuditLogCollectorSettings st = null;
            var pathManager = new MailboxAuditLogRepositoryPathManager(
                moGuid, 
                stArchivePath
                );
            var basePath = pathManager.GetBaseManagedObjectPath();
            var fs = new SettingsStore(basePath);
            // A file in the managed object's folder takes precedence over the module-level one.
            if (fs.TryLoad(out st))
            {
                Trace.TraceInformation("Loaded config from path: " + basePath);
                st.ManagedObject = moName;
                st.ManagedObjectGuid = moGuid;
                st.ShortTermArchivePath = stArchivePath;
                return st;
            }

            // The module folder is shared by all managed objects under the same archive path.
            var modulePath = pathManager.GetModulePath();
            fs = new SettingsStore(modulePath);
            if (fs.TryLoad(out st))
            {
                Trace.TraceInformation("Loaded config from path: " + modulePath);
                st.ManagedObject = moName;
                st.ManagedObjectGuid = moGuid;
                st.ShortTermArchivePath = stArchivePath;
                return st;
            }

            Trace.TraceInformation("Loading settings from config file");

            // No file was found. Because fs now points at the module folder, Save writes the
            // defaults there. Later calls for any managed object under this archive path will then
            // load this file.
            st = new MailboxAuditLogCollectorSettings
            {
                ManagedObjectGuid = moGuid,
                ManagedObject = moName,
                MaxCollectEvents = maxEvents,
                ExtendedLogging = extLogging, 
                InitialCollectionGap = 2,
                DbgPause = 0,
                EventCountPerAdevtFile = 1000, 
                ShortTermArchivePath = stArchivePath
            };
            fs.Save(st);
            return st;
        }
    }
}
