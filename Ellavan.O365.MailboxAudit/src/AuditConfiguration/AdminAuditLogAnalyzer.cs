/*
 * Applies mailbox audit settings to the mailboxes named in newly seen admin audit log permission
 * events. Each event from the data provider is resolved to an identity and looked up over the
 * PowerShell connection, and each supported mailbox found is configured. Per-event failures become
 * Failure service records in the caller's errors list, tagged with the managed object name. Lookup
 * failures are only traced.
 */
namespace Ellavan.O365.MailboxAudit.AuditConfiguration
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using Ellavan.Auditing.Services.EllavanLogging;
    using Ellavan.Common.Powershell;
    using Ellavan.Common.Services;
    using Ellavan.O365.ExchangeOnlineResources;

    public class AdminAuditLogAnalyzer
    {
        private AdminAuditLogDataProvider _dataProvider;
        private string _managedObjectName;
        public AdminAuditLogAnalyzer(Guid managedObjectId, string ManagedObjectName, string shortTermArchivePath)
        {
            _dataProvider = new AdminAuditLogDataProvider(managedObjectId, shortTermArchivePath);
            _managedObjectName = ManagedObjectName;
        }

        /// <summary>
        /// The caller supplies an open connection and a list that collects per-event failures.
        /// Anything that escapes the per-event handling, such as an error while reading the log, is
        /// only traced and is not added to errors.
        /// </summary>
        public void ProcessEvents(
            IPowershellConnection connection,
            IList<ServiceRecord> errors)
        {
            try
            {
                Trace.TraceInformation(@"Analyzing AAL events");
                ProcessEventsInternal(connection, errors);
                Trace.TraceInformation(@"Done analyzing AAL events");
            }
            catch (Exception ex)
            {
                Trace.TraceError(@"Unhandled error while analyzing AAL events: {0}", ex.ToString());
            }
        }

        private void ProcessEventsInternal(IPowershellConnection connection, IList<ServiceRecord> errors)
        {
            foreach (var e in _dataProvider.CollectEvents())
            {
                // This is declared outside the try so both catch blocks can put it in their
                // messages. It stays empty if resolving the identity failed.
                var mailboxIdentity = string.Empty;
                try
                {
                    var modifiedObject = AALIdentityAnalyzer.GetModifiedObject(e);
                    mailboxIdentity = modifiedObject;

                    TraceHelper.TraceVerbose(String.Format("Processing event for mailbox {0}...", mailboxIdentity));

                    IEnumerable<ADA.ExchangeServer.PSMailbox> mailboxes = null;
                    try
                    {
                        mailboxes = ADA.ExchangeServer.MailboxEnumeratorUtils.GetSpecificMailbox(connection, mailboxIdentity, false);
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError($@"Unable get or create mailbox {mailboxIdentity ?? string.Empty}: {ex}");
                        // A failed lookup skips the event without adding to errors, because the
                        // outer catch blocks are not reached.
                        continue;
                    }

                    // Zero or several matches are only traced. Processing goes on with whatever
                    // was returned, so a zero result configures nothing.
                    if (mailboxes.Count() != 1)
                    {
                        Common.Services.TraceHelper.TraceVerbose("Requested mailboxes amount is : " + mailboxes.Count());
                    }
                    foreach (var mailbox in mailboxes)
                    {
                        // Unsupported mailbox types are skipped with a trace and add no error
                        // record.
                        if (ADA.ExchangeServer.MailboxEnumeratorUtils.IsSupportedMailboxType(mailbox))
                        {
                            AuditTunerExceptionHelper.ConfigureAudit(mailbox, connection);
                        }
                        else
                        {
                            TraceHelper.TraceVerbose($"Mailbox {mailbox.Identity} is type {mailbox.Type}, which is not supported.");
                        }
                    }

                    TraceHelper.TraceVerbose($"Done processing event for mailbox {mailboxIdentity}");

                }
                catch (MailboxAuditConfigurationException ex)
                {
                    // Configuration failures keep the exception's own message, unlike the general
                    // catch below.
                    errors.Add(
                        new ServiceRecord
                        {
                            Message = ex.Message,
                            Status = Status.Failure,
                            Location = _managedObjectName,
                            Source = CollectorResources.EventSource
                        });
                }
                catch (Exception ex)
                {
                    // Other errors put the mailbox identity into the resource message, are
                    // recorded and traced with the full exception, and the loop moves on to the
                    // next event.
                    var errorMessage = string.Format(MailboxAudit.Resources.Resources.ConfigureMailboxAuditError, mailboxIdentity, ex.Message);
                    errors.Add(
                        new ServiceRecord
                        {
                            Message = errorMessage,
                            Status = Status.Failure,
                            Location = _managedObjectName,
                            Source = CollectorResources.EventSource
                        });
                    Trace.TraceError($"Error while processing event for mailbox {mailboxIdentity}: {ex}");
                }
            }
        }
    }
}
