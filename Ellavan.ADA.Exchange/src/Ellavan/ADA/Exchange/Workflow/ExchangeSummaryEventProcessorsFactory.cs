/*
 * Supplies the entry processors used by the Exchange summary. The event processor reads event
 * files either from a configured per-server list or from the time range between the previous and
 * current snapshots. The audit-logging processor reads through an admin audit log manager chosen
 * the same way: from cutoff settings when they are given, otherwise from the snapshot range. That
 * manager is created once and shared by every processor this factory returns.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Workflow;
using System.Collections.Generic;
using Ellavan.ADA.Common.AAL;
using Ellavan.ADA.Common.EventAnalysis;
using Ellavan.ADA.Common.EventFileEngine;

namespace Ellavan.ADA.Exchange.Workflow
{
    public class ExchangeSummaryEventProcessorsFactory : IEventProcessorsFactory
    {
        private readonly CTaskInfo taskInfo;
        private readonly ISnapshotInfoProvider snapshotInfoProvider;
        private readonly AdminAuditLogCollectionSettings settings;
        /// <summary>
        /// When this list is null, event files are selected by the snapshot time range instead.
        /// </summary>
        private readonly List<EllaVanFileByServer> eventSettings;
        /// <summary>
        /// Created on the first GetAuditLoggingEntryProcessor call, then reused by every later
        /// call.
        /// </summary>
        private IAdminAuditLoggingManager adminAuditLoggingManager;

        public ExchangeSummaryEventProcessorsFactory(CTaskInfo taskInfo, ISnapshotInfoProvider snapshotInfoProvider,
            List<EllaVanFileByServer> eventSettings, AdminAuditLogCollectionSettings settings = null)
        {
            this.taskInfo = taskInfo;
            this.snapshotInfoProvider = snapshotInfoProvider;
            this.settings = settings;
            this.eventSettings = eventSettings;
        }

        public IEventEntryProcessor GetEventEntryProcessor()
        {
            // The snapshot info is fetched on every call, even when the configured list makes it
            // unused.
            var snapshotInfo = this.snapshotInfoProvider.GetSnapshotInfo();

            IEventLogManager manager;
            // Either manager is rooted at the task's domain name and repository base directory.
            // Only the way files are chosen differs.
            if (this.eventSettings != null)
            {
                manager = new ConfigurationBasedEventLogManager(this.taskInfo.DomainName, this.taskInfo.Repository.BaseDirectory,
                    this.eventSettings);
            }
            else
            {
                manager = new TimeRangeEventFileManager(this.taskInfo.DomainName, this.taskInfo.Repository.BaseDirectory,
                snapshotInfo.Previous.TimeOfSnapshot, snapshotInfo.Current.TimeOfSnapshot);
            }
            IEventLogManager eventLogManager = manager;
            // Event entries pass through a user filter scoped to the task's domain before the
            // processor sees them.
            return new EventEntryProcessor(new EventLogUserFilter(this.taskInfo.DomainName, eventLogManager));
        }

        public IAuditLoggingEntryProcessor GetAuditLoggingEntryProcessor()
        {
            // Each call returns a new processor wrapping the same cached manager, so the snapshot
            // range is read at most once per factory.
            if (this.adminAuditLoggingManager == null)
            {
                // Settings passed to the constructor take precedence. Because the parameter
                // defaults to null, the time-range manager is the default choice.
                if (this.settings != null)
                {
                    this.adminAuditLoggingManager =
                        new CutoffAdminAuditLogManager(this.taskInfo, this.settings);
                }
                else
                {
                    var snapshotInfo = this.snapshotInfoProvider.GetSnapshotInfo();

                    this.adminAuditLoggingManager = new TimeRangeAdminAuditLoggingManager(this.taskInfo,
                        snapshotInfo.Previous.TimeOfSnapshot, snapshotInfo.Current.TimeOfSnapshot);
                }
            }

            return new AdminAuditLoggingEntryProcessor(this.adminAuditLoggingManager);
        }
    }
}
