namespace Ellavan.O365.Teams.Collector.AzureAD
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using AuditCore;

    using Common;
    using Common.Logging;
    using Common.Utils;

    using Inegration;

    /// <summary>
    /// Changes collector for Azure AD: pages the Teams changes of one scope item from the Azure AD
    /// service, continuing from the cookie kept in the working folder, and reports the service's
    /// records and the item's service status when it finishes.
    /// </summary>
    public class AzureADCollector : AzureADCollectorBase, ICollector
    {
        /// <summary>
        /// The file in the working folder that holds the changes and health-records cookies.
        /// </summary>
        private const string CookieFileName = "cookie.txt";

        private readonly TeamsChangesServiceConnector connector;
        private readonly Func<string, CompletionCode?> readItemStatus;
        private readonly Action<string, CompletionCode> writeItemStatus;

        /// <summary>
        /// Initializes a new instance of the <see cref="AzureADCollector"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="readItemStatus">Reads the completion code the service stored for an item (null when none).</param>
        /// <param name="writeItemStatus">Receives this collector's completion code for the item.</param>
        /// <param name="workingFolder">The working folder.</param>
        public AzureADCollector(SingleItemCollectorContext context, Func<string, CompletionCode?> readItemStatus,
            Action<string, CompletionCode> writeItemStatus, string workingFolder)
            : base(context, workingFolder, isSit: false)
        {
            this.readItemStatus = readItemStatus;
            this.writeItemStatus = writeItemStatus;

            FileUtil.EnsureFolder(workingFolder);
            string cookieFile = Path.Combine(workingFolder, CookieFileName);
            TeamsChangesServiceConnector.TryParseCookie(cookieFile, out string cookie, out string errorsCookie, File.Exists(cookieFile));

            this.connector = new TeamsChangesServiceConnector(context.MonitoringPlanId, context.ScopeItem.ItemId, context.CreationTime,
                cookieFile, cookie, errorsCookie, context.CancellationToken);
        }

        public string CollectorName => "Collector.AzureAD";

        /// <summary>
        /// The changes, fetched page by page while the caller enumerates; service failures come
        /// out as handled collector exceptions.
        /// </summary>
        public IEnumerable<IACNode> GetActivityRecords()
        {
            return new AuditNodeEnumerator(this.connector.GetChanges(), this.healthLog, false);
        }

        /// <summary>
        /// The records given out so far are stored: the cookie moves past them.
        /// </summary>
        public void ActivityRecordBatchIsHandled()
        {
            this.connector.StoreCookie();
        }

        public ActivityUpdater GetActivityUpdater()
        {
            return new AzureActivityUpdater(this.context.ScopeItem, this.context.MonitoringPlanId, this.context.MonitoringPlanName);
        }

        public bool DumpActivityRecordsIsAllowed()
        {
            return CollectorSettings.Current.ChangesCollectSettings.DumpAzureADActivityRecords;
        }

        /// <summary>
        /// Logs the service's health records, adds the item's status stored by the service, and
        /// hands the result on for the item.
        /// </summary>
        public CompletionCode Finish(bool closeSession)
        {
            string itemId = this.context.ScopeItem.ItemId;
            CompletionCode completionCode;
            try
            {
                completionCode = this.LogServiceRecords(this.connector.GetServiceRecords(), out _);
            }
            catch (ServiceException ex)
            {
                throw HandleServiceException(this.healthLog, ex, false);
            }
            finally
            {
                this.connector.Dispose();
            }

            CompletionCode? serviceStatus = this.readItemStatus?.Invoke(itemId);
            if (serviceStatus != null)
            {
                Logger.Info($"Azure AD service status for item {itemId}: {serviceStatus.Value}");
                completionCode |= serviceStatus.Value;
            }

            // Nothing found wrong: the run succeeded.
            if (completionCode == CompletionCode.None)
            {
                completionCode = CompletionCode.Success;
            }

            this.writeItemStatus?.Invoke(itemId, completionCode);
            return completionCode;
        }
    }
}
