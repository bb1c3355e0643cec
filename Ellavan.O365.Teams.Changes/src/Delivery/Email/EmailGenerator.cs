/*
 * Turns a stream of change nodes into the node trees an email is built from: collector settings, a
 * summary with completion state, license and host details, the recipient list, and size-limited
 * chunks of changes. The constructor builds CollectorDataNode, SummaryDataNode and, when any
 * recipient is enabled, EmailsNode. ProcessChanges then streams the changes lazily in chunks and
 * tallies a count per action caption in a dictionary the generator keeps. The Summaries node built
 * from that tally is attached to SummaryDataNode only after the caller has enumerated every chunk,
 * so the summary is complete only once that enumeration finishes.
 */
using Ellavan.AuditCore;

using Ellavan.O365.Teams.Changes.Model;
using Ellavan.O365.Teams.Common;
using Ellavan.O365.Teams.Common.Configuration.Model;
using Ellavan.O365.Teams.Common.Licenses;
using Ellavan.O365.Teams.Common.Logging;
using Ellavan.O365.Teams.Common.Utils;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.O365.Teams.Changes.Delivery.Email
{
    public class EmailGenerator
    {
        private IACNode _collectorDataNode;
        private IACNode _summaryDataNode;
        private IACNode _emailsNode;

        /// <summary>
        /// Count of processed changes keyed by display caption, not by enum value. It is never
        /// reset, so a second ProcessChanges call adds to the earlier totals.
        /// </summary>
        private readonly IDictionary<string, uint> _summaryRecordsCountByActionType;

        private readonly EmailType _emailType;

        /// <summary>
        /// Name of the attribute on each change node whose integer value is cast to ActionType when
        /// counting.
        /// </summary>
        public static readonly string AcNodeActionAttributeName = "Action";
        /// <summary>
        /// Maps each counted action to the caption used both as the tally key and as the Action
        /// attribute in the summary. Actions missing from this map are not counted.
        /// </summary>
        private static readonly IReadOnlyDictionary<ActionType, string> ActionTypes = new Dictionary<ActionType, string>
        {
            { ActionType.Added, "Added" },
            { ActionType.Removed, "Removed" },
            { ActionType.Modified, "Modified" },
            { ActionType.Read, "Read" },
            { ActionType.Renamed, "Renamed" },
            { ActionType.Moved, "Moved" },
            { ActionType.CheckedIn, "Checked In" },
            { ActionType.CheckedOut, "Checked Out" },
            { ActionType.DiscardedCheckOut, "Discarded Check Out" },
            { ActionType.Copied, "Copied" }
        };

        public IACNode CollectorDataNode
        {
            get => _collectorDataNode;
            private set => _collectorDataNode = value;
        }

        public IACNode SummaryDataNode
        {
            get => _summaryDataNode;
            private set => _summaryDataNode = value;
        }

        public IACNode EmailsNode
        {
            get => _emailsNode;
            private set => _emailsNode = value;
        }

        public EmailGenerator(EmailType emailType, string monitoginPlanId, License license, SummaryNotification notificationConfiguration, CompletionCode completionCode, string workingDirectory)
        {
            // Every caption starts at zero, so the summary lists all ten actions even when a count
            // stays zero.
            _summaryRecordsCountByActionType = ActionTypes.ToDictionary(pair => pair.Value, pair => 0U);

            _emailType = emailType;

            CollectorDataNode = ACNodeFactory.CreateNode("CollectorData");
            // Only LicenseExpired selects the LicenseExpired package; Summaries and every other email
            // type use Normal.
            CollectorDataNode.SetAttribute("Collector", (_emailType == EmailType.Summaries
                ? XsltPackage.Normal
                : _emailType == EmailType.LicenseExpired
                    ? XsltPackage.LicenseExpired
                    : XsltPackage.Normal).ToString());
            CollectorDataNode.SetAttribute("Type", "Change");
            CollectorDataNode.SetAttribute("MonitoringPlanId", monitoginPlanId);
            CollectorDataNode.SetAttribute("WorkingDirectory", workingDirectory);

            Logger.Verbose($"Email collector node {CollectorDataNode.ToStringPresentation(true)}");

            SummaryDataNode = ACNodeFactory.CreateNode("SummaryData");
            // The error flag is tested before the warning flag, so a code that has both bits set
            // is reported as Error.
            SummaryDataNode.SetAttribute("CompletionCode", (((completionCode & CompletionCode.Error) == CompletionCode.Error
                    ? CollectionState.Error
                        : (((completionCode & CompletionCode.Warning) == CompletionCode.Warning))
                    ? CollectionState.Warning
                        : CollectionState.None)).ToString());
            SummaryDataNode.SetAttribute("ReportSubject", Properties.Resources.EmailSubject);
            SummaryDataNode.SetAttribute("ReportsReferenceURL", "https://www.vendor.example/go/remote?docId=602501&version=10.3&language=en_US&tocId=6025");
            SummaryDataNode.SetAttribute("AttachDetailsAsCSV", notificationConfiguration.AttachDetailsAsCSV);
            SummaryDataNode.SetAttribute("CompressAttachments", notificationConfiguration.CompressAttachments);
            SummaryDataNode.SetAttribute("LicenseLessThanWeek", emailType == EmailType.Initial);

            using (var collectionInfoNode = ACNodeFactory.CreateNode("CollectionInfo"))
            {
                collectionInfoNode.SetAttribute("MachineName", CommonUtil.GetComputerFQDN());
                collectionInfoNode.SetAttribute("MachineIsDC", true);
                collectionInfoNode.SetAttribute("ProductURL", "http://www.vendor.example/auditor.html");
                collectionInfoNode.SetAttribute("ProductReferenceURL", "https://www.vendor.example/go/remote?docId=602491&version=10.3&language=en_US&tocId=6024");
                using (var licenseNode = ACNodeFactory.CreateNode("License"))
                {
                    // With no expiry the day count is reported as long.MaxValue rather than left
                    // out.
                    licenseNode.SetAttribute("DaysRemaining", license.DaysLeft != null ? license.DaysLeft.Value.Days : long.MaxValue);
                    licenseNode.SetAttribute("RecordsRemaining", license.LicenseType);
                    licenseNode.SetAttribute("IsLicenseWarning", license.IsOutOfCompliance);
                    collectionInfoNode.AddChild(licenseNode);
                }
                SummaryDataNode.AddChild(collectionInfoNode);
            }
            Logger.Verbose($"Email SummaryData node {SummaryDataNode.ToStringPresentation(true)}");

            // EmailsNode is created only if at least one recipient is enabled; otherwise it stays
            // null.
            if (notificationConfiguration.EmailRecipients.Any(recipient => recipient.IsEnabled))
            {
                EmailsNode = ACNodeFactory.CreateNode("Emails");
                // Once the node exists, every recipient is written, including disabled ones, and
                // the Enabled flag records which ones are active.
                foreach (SummaryNotification.Recipient recipient in notificationConfiguration.EmailRecipients)
                {
                    // A fresh GUID names each recipient child, so two recipients with the same
                    // address still get distinct child names.
                    using (var emailNode = ACNodeFactory.CreateNode(Guid.NewGuid().ToString()))
                    {
                        emailNode.SetAttribute("Address", recipient.Address);
                        emailNode.SetAttribute("Enabled", recipient.IsEnabled);
                        EmailsNode.AddChild(emailNode);
                    }
                }
                Logger.Info($"Email Gen Recipients node {EmailsNode.ToStringPresentation(true)}");
            }
        }

        /// <summary>
        /// Lazy iterator: nothing runs until the caller enumerates. For any type other than
        /// Summaries it yields nothing and never reads the changes.
        /// </summary>
        public IEnumerable<IACNode> ProcessChanges(IEnumerable<IACNode> changes, uint chunkLimit)
        {
            if (_emailType == EmailType.Summaries)
            {
                foreach (var change in ProcessSummariesChanges(changes, chunkLimit))
                {
                    yield return change;
                }

                // This runs only after the last chunk has been yielded, so the tally covers every
                // change in the stream.
                var summariesNode = CreateSummariesNode();
                // add 'summaries'  node to previously created SummaryDataNode
                {
                    // An existing Summaries child is removed and disposed first, so a repeated
                    // call replaces the summary instead of adding a second one.
                    if (SummaryDataNode.ChildrenDict.TryGetValue(summariesNode.Name, out IACNode oldNode))
                    {
                        SummaryDataNode.RemoveChild(oldNode);
                        oldNode.Dispose();
                    }

                    SummaryDataNode.AddChild(summariesNode);
                }
                summariesNode.Dispose();
            }
        }

        #region 'Summaries' email
        private IACNode CreateSummariesNode()
        {
            var summariesNode = ACNodeFactory.CreateNode("Summaries");
            var actionsNode = ACNodeFactory.CreateNode("Actions");

            // Each dictionary entry becomes one Summary child holding the caption and its count.
            foreach (var summariesCountByActionType in _summaryRecordsCountByActionType)
            {
                using (var summaryNode = ACNodeFactory.CreateNode(null, "Summary"))
                {
                    summaryNode.SetAttribute("Action", summariesCountByActionType.Key);
                    summaryNode.SetAttribute("Count", summariesCountByActionType.Value);
                    actionsNode.AddChild(summaryNode);
                }
            }

            summariesNode.AddChild(actionsNode);
            Logger.Debug("Summaries node" + actionsNode.ToStringPresentation(true));

            return summariesNode;
        }

        /// <summary>
        /// Groups changes into "changes" nodes of at most chunkLimit children each. For example,
        /// with chunkLimit 2 and five changes it yields chunks of 2, 2 and 1. An empty stream
        /// yields nothing. A chunkLimit of zero makes the modulo divide by zero.
        /// </summary>
        private IEnumerable<IACNode> ProcessSummariesChanges(IEnumerable<IACNode> changes, uint chunkLimit)
        {
            uint ctr = 0; // reset changes count
            IACNode currentChangesChunkNode = null;
            try
            {
                foreach (IACNode change in changes)
                {
                    // create new '/CollectorData/changes' node for every <email_chunk_size> changes
                    {
                        // The counter is tested before it is incremented, so a new chunk starts on
                        // the 1st, (chunkLimit+1)th, and so on, change. The previous full chunk is
                        // yielded before it is replaced.
                        if (ctr++ % chunkLimit == 0)
                        {
                            if (currentChangesChunkNode != null)
                            {
                                if (CollectorSettings.Current.ChangesCollectSettings.DumpSummaryRecords && Logger.IsEnabledForDebug())
                                {
                                    Logger.Debug("Email Gen changes Node: " + currentChangesChunkNode.ToStringPresentation(true));
                                }
                                yield return currentChangesChunkNode;
                            }
                            currentChangesChunkNode = ACNodeFactory.CreateNode("changes");
                        }
                    }

                    currentChangesChunkNode.AddChild(change);

                    // aggregate per-action summary counts
                    ProcessActionCounts(change);

                    // Each change is disposed once it has been added to the chunk and counted.
                    change.Dispose();
                }

                // Yields the final, possibly partial chunk, which the loop never reaches on its
                // own because a yield happens only when the next chunk begins.
                if (currentChangesChunkNode != null)
                {
                    if (CollectorSettings.Current.ChangesCollectSettings.DumpSummaryRecords && Logger.IsEnabledForDebug())
                    {
                        Logger.Debug("Email Gen changes Node: " + currentChangesChunkNode.ToStringPresentation(true));
                    }
                    yield return currentChangesChunkNode;
                }
            }
            finally
            {
                // Runs when enumeration ends or the caller stops early, and disposes the chunk
                // that was current at that moment. The caller should therefore finish using the
                // last yielded chunk before ending the iteration.
                currentChangesChunkNode?.Dispose();
            }
        }

        /// <summary>
        /// Adds one to the tally for the change's action. A value that has no caption in
        /// ActionTypes is ignored.
        /// </summary>
        private void ProcessActionCounts(IACNode changeActionNode)
        {
            var action = (ActionType)changeActionNode.GetAttributeInt32(AcNodeActionAttributeName);
            if (!ActionTypes.TryGetValue(action, out string actionCaption))
                return;

            ++_summaryRecordsCountByActionType[actionCaption];
        }
        #endregion
    }
}
