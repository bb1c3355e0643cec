/*
 * Yields the admin audit log events that add mailbox permissions and have not been handled yet,
 * and remembers where to resume. CollectEvents loads the saved marker, which is the run date and
 * identity of the last handled event. It reads the log until it meets that marker and records the
 * first event it read as the new marker. Because it is an iterator, the marker is saved only after
 * the caller enumerates to the end; stopping early or an exception keeps the old marker.
 */
namespace Ellavan.O365.MailboxAudit.AuditConfiguration
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using Ellavan.ADA.ExchangeServer.AdminAuditLog;
    using Ellavan.Common.Services.Time;
    using Ellavan.O365.ExchangeAuditServices.AdminAuditLog;

    internal class AdminAuditLogDataProvider
    {
        private readonly AuditSettingsManager _auditSettingsManager;
        private readonly HashSet<string> _targetCmdlets;
        private readonly HashSet<string> _targetCmdletParams;
        private readonly Guid _managedObjectId;
        private readonly string _shortTermArchivePath;

        public AdminAuditLogDataProvider(Guid guid, string shortTermArchivePath)
        {
            _managedObjectId = guid;
            _shortTermArchivePath = shortTermArchivePath;
            _auditSettingsManager = new AuditSettingsManager(guid, shortTermArchivePath);
            _targetCmdlets = new HashSet<string>
                     {
                         @"Add-MailboxPermission".ToLower()
                     };
            // An event qualifies if it carries at least one of these parameter names, compared
            // without regard to case. The cmdlet set above is stored lowercase and matched against
            // the lowered cmdlet name.
            _targetCmdletParams = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { @"AccessRights", @"User", @"Trustee", @"Identity" };
        }

        public IEnumerable<AdminAuditLogEvent> CollectEvents()
        {
            AdminAuditLogEvent lastProcessedEvent = null;
            _auditSettingsManager.Load();
            var settings = _auditSettingsManager.Settings;
            Trace.TraceInformation($@"Last processed event is {DateTimeFunctions.DateTimeToIso8601String(settings.LastAalEventDate)} {settings.LastAalEventIdentity}");

            using (var auditLogReader = AdminAuditLogFactory.CreateAuditLogReader(_managedObjectId,_shortTermArchivePath))
            {
                AdminAuditLogEvent aalEvent;
                while ((aalEvent = auditLogReader.Read()) != null)
                {
                    // Both run date and identity must match the saved marker. Events that come
                    // after it in read order are treated as already handled and are not read.
                    if (aalEvent.RunDate == settings.LastAalEventDate && aalEvent.Identity == settings.LastAalEventIdentity)
                    {
                        Trace.TraceInformation($@"Event {aalEvent.Identity} {DateTimeFunctions.DateTimeToIso8601String(aalEvent.RunDate)} was previously processed");
                        break;
                    }

                    // The first event read becomes the next marker whether it qualifies or not.
                    if (lastProcessedEvent == null)
                    {
                        lastProcessedEvent = aalEvent;
                        Trace.TraceInformation($@"Last event is {DateTimeFunctions.DateTimeToIso8601String(lastProcessedEvent.RunDate)} {lastProcessedEvent.Identity}");
                    }

                    // if the event is one for which we need to apply settings, then return them until we process all events
                    if (IsPermissionFilterModifyingEvent(aalEvent))
                    {
                        // Each event goes to the caller before the next one is read, so mailbox
                        // configuration runs while the reader is still open.
                        yield return aalEvent;
                    }
                }
            }

            // Update settings to the last processed event. In order to resume the log reading next time from the very same place where we stopped.
            SaveEventInformation(lastProcessedEvent);
        }
        private bool IsPermissionFilterModifyingEvent(AdminAuditLogEvent aalEvent)
        {
            // For example, Add-MailboxPermission passes here in any casing. Any other cmdlet is
            // rejected before its parameters are checked.
            if (!_targetCmdlets.Contains(aalEvent.Cmdlet.ToLower()))
            {
                return false;
            }

            foreach (var parameter in aalEvent.CmdletParameters)
            {
                if (!_targetCmdletParams.Contains(parameter.Name.ToLower()))
                {
                    continue;
                }

                return true;
            }

            return false;
        }

        private void SaveEventInformation(AdminAuditLogEvent lastEvent)
        {
            // Null means the loop found nothing new: the log was empty or the marker came first.
            // In that case the stored marker is left unchanged.
            if (lastEvent == null)
            {
                Trace.TraceInformation(@"There is nothing new to save");
            }
            else
            {
                Trace.TraceInformation($@"Setting has been saved: last processed event is {lastEvent.Identity}");
                _auditSettingsManager.Settings.LastAalEventIdentity = lastEvent.Identity;
                _auditSettingsManager.Settings.LastAalEventDate = lastEvent.RunDate;
                _auditSettingsManager.Save();
            }
        }
    }
}
