/*
 * Sends the summary email for a monitoring plan after data collection, then clears the email
 * storages and the stored completion result when sending succeeds, when nothing was sent, or when
 * sending throws. Run picks the completion code shown in the email, builds storage managers
 * through the injected delegate, gathers every storage node from them and hands them to an
 * EmailSender built around an EmailGenerator. DbCleanup removes the storages through their
 * managers and deletes the completion result for the working folder, and every manager is disposed
 * in the finally block after any cleanup.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ellavan.O365.Teams.Changes.Properties;
using Ellavan.O365.Teams.Changes.Delivery.Email;
using Ellavan.AuditCore;
using Ellavan.O365.Teams.Common;
using Ellavan.O365.Teams.Common.Configuration.Model;
using Ellavan.O365.Teams.Common.Licenses;
using Ellavan.O365.Teams.Common.Logging;
using Ellavan.O365.Teams.Common.Logging.HealthLog;
using Ellavan.O365.Teams.Common.Storages;
using Ellavan.O365.Teams.Common.Utils.Extensions;

namespace Ellavan.O365.Teams.AuditRunner.Workflows
{
    public class SendSummaryEmailWorkflow : IAllItemsWorkflow
    {
        private readonly Func<AllItemsCollectorContext, IList<INodeStorageManager>> _emailsStorageManagersDelegate;
        private readonly License _license;
        private readonly SummaryNotification _notificationSettings;
        /// <summary>
        /// Code from the data collection step, used instead of the stored result on forced runs or
        /// when it carries ConnectionWarning.
        /// </summary>
        private readonly CompletionCode _dataCollectCompletionCode;

        public SendSummaryEmailWorkflow(Func<AllItemsCollectorContext, IList<INodeStorageManager>> emailsStorageManagersDelegate, SummaryNotification notificationSettings, License license, CompletionCode dataCollectCompletionCode)
        {
            this._emailsStorageManagersDelegate = emailsStorageManagersDelegate;
            this._license = license;
            this._notificationSettings = notificationSettings;
            this._dataCollectCompletionCode = dataCollectCompletionCode;
        }

        public bool PerScopeItemRun => false;

        public bool StoreCompletionResult => false;

        public AuditTaskType AuditTaskType => AuditTaskType.Changes;

        public CompletionCode Run(AllItemsCollectorContext context)
        {
            // Example: on an unforced run whose collection code lacks ConnectionWarning, the
            // stored result for the working folder is read and its ConnectionWarning bit is
            // cleared before the code goes into the email.
            var completionCode = context.IsForcedRun || _dataCollectCompletionCode.HasFlag(CompletionCode.ConnectionWarning)
                ? _dataCollectCompletionCode
                : WorkflowHelper.ResultsKeeper.GetCompletionResult(context.MonitoringPlanWorkingFolder, true) & ~CompletionCode.ConnectionWarning;

            var emailRepositoriesList = _emailsStorageManagersDelegate(context);
            var emailSenderCode = CompletionCode.Success;
            try
            {
                // With no enabled recipient the method returns Success without cleanup, so
                // storages and the stored completion result are kept; the managers are still
                // disposed in finally.
                if (!_notificationSettings.EmailRecipients.Any(r => r.IsEnabled))
                {
                    Logger.Info("No email notification recipients found, skipped");
                    return emailSenderCode;
                }

                var generator = new EmailGenerator(EmailType.Summaries,
                    context.MonitoringPlanId,
                    _license, _notificationSettings,
                    completionCode,
                    context.MonitoringPlanWorkingFolder);

                // GetStorages yields nested collections, flattened twice here so the nodes from
                // every manager go into one list for a single send.
                var acNodes = emailRepositoriesList
                    .Select(emailsRepository => emailsRepository.GetStorages().SelectMany(es => es))
                    .SelectMany(storages => storages)
                    .ToList();

                var emailSender = new EmailSender(generator);
                emailSenderCode = emailSender
                    .SendEmail(acNodes, context.CancellationToken).ProcessResult(context.HealthLog, out var isMessageSent);

                // A non-success result with at least one message sent keeps the storages and
                // completion result; only full success or no message at all clears them.
                if (emailSenderCode == CompletionCode.Success)
                {
                    DbCleanup(emailRepositoriesList, context.MonitoringPlanWorkingFolder);
                }
                else if (!isMessageSent)
                {
                    Logger.Warning("No messages sent, clean emails DB");
                    DbCleanup(emailRepositoriesList, context.MonitoringPlanWorkingFolder);
                }
                return emailSenderCode;
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to send email", ex);
                context.HealthLog.WriteEvent(Events.CommonErrorWithoutItemEvent(Resources.UnexpectedMailError.AsFormat(ex.Message)));
                // Any exception in this block, from building the generator through processing the
                // send result, is reported as Error and still clears the storages.
                DbCleanup(emailRepositoriesList, context.MonitoringPlanWorkingFolder);
                return CompletionCode.Error;
            }
            finally
            {
                // Disposal runs last, after any DbCleanup call, because cleanup still works
                // through these managers.
                emailRepositoriesList.ForEach(manager => manager.Dispose());
            }
        }

        private void DbCleanup(IEnumerable<INodeStorageManager> managers, string folderPath)
        {
            Logger.Info("Clean emails and users DB and remove completion results");
            // Each storage is removed through the manager that returned it, then the folder's
            // completion result is deleted so a later Run that reads it finds none.
            managers.ForEach(manager => manager.GetStorages().ForEach(storage => manager.RemoveStorage(storage)));
            WorkflowHelper.ResultsKeeper.DeleteCompletionResult(folderPath);
        }
    }
}
