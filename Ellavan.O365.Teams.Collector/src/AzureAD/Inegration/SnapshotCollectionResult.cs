/*
 * Holds the outcome of a collection run: an optional overall status, the session time, a
 * description and the service records, whose list the constructor creates so it starts empty
 * rather than null.
 */
namespace Ellavan.O365.Teams.Collector.AzureAD.Inegration
{
	using System;
	using System.Collections.Generic;

	public class SnapshotCollectionResult
	{
		public enum Status
		{
			RunInProgress = 0x0,
			Completed = 0x1,
			Failed = 0x2,
			CompletedPartially = 0x3
		}

		public SnapshotCollectionResult() => this.ServiceRecords = new List<ServiceRecord>();

		public System.Nullable<Status> StatusValue
		{
			get;
			set;
		}
		public DateTime SessionTime
		{
			get;
			set;
		}
		public string Description
		{
			get;
			set;
		}
		public IList<ServiceRecord> ServiceRecords
		{
			get;
			set;
		}
	}
}
