/*
 * Supplies event processors for a Group Policy summary task. Only event-log entries are handled,
 * read from the task repository's base directory for the task's domain between two snapshot times.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.EventAnalysis;
using Ellavan.ADA.Common.EventFileEngine;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.Workflow;

namespace Ellavan.ADA.GroupPolicy.Workflow
{
	public class GpSummaryEventProcessorsFactory : IEventProcessorsFactory
	{
		public GpSummaryEventProcessorsFactory(CTaskInfo taskInfo, ISnapshotInfoProvider snapshotInfoProvider)
		{
			this.taskInfo = taskInfo;
			this.snapshotInfoProvider = snapshotInfoProvider;
		}

		public IEventEntryProcessor GetEventEntryProcessor()
		{
			// Snapshot times are read on every call, so the file window always spans the previous
			// snapshot's time to the current snapshot's time.
			var snapshotPairInfo = snapshotInfoProvider.GetSnapshotInfo();

			return new EventEntryProcessor(new EventLogUserFilter(taskInfo.DomainName,
				new TimeRangeEventFileManager(taskInfo.DomainName, taskInfo.Repository.BaseDirectory, snapshotPairInfo.Previous.TimeOfSnapshot, snapshotPairInfo.Current.TimeOfSnapshot)));
		}

		public IAuditLoggingEntryProcessor GetAuditLoggingEntryProcessor()
		{
			// Audit logging entries are not processed for this task type; callers always receive
			// null.
			return null;
		}

		private readonly CTaskInfo taskInfo;
		private readonly ISnapshotInfoProvider snapshotInfoProvider;
	}
}
