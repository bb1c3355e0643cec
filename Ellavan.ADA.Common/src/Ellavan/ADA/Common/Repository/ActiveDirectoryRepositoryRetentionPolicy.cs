using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;
using Ellavan.Auditing.Workflow;
using System.Diagnostics;
using Ellavan.ADA.Common;

using Ellavan.ADA.Common.Repository;

namespace Ellavan.ADA.Common.Repository
{
	/// <summary>
	/// Applies the retention period to the repository's real-time changes directory. It runs file
	/// retention four times, once per file extension, each time with
	/// ADSnaps_Shared_functions.TryParseSnapshotDateTime as the date parser. It then runs the
	/// shared retention step.
	/// </summary>
	public class ActiveDirectoryRepositoryRetentionPolicy : RepositoryRetentionPolicy
	{
		public ActiveDirectoryRepositoryRetentionPolicy(Repository repository, int retentionPeriod)
			: base(repository, retentionPeriod)
		{
		}

		public override void PerformRetentionCore()
		{
			Trace.TraceInformation("ActiveDirectoryRepositoryRetentionPolicy.PerformRetentionCore");
			// perform file based directory retention
			this.PerformFileRetention(this.Repository.RealTimeChangesDirectory, ADAConstants.LIVECHANGESFILEEXTENTION, ADSnaps_Shared_functions.TryParseSnapshotDateTime);
			this.PerformFileRetention(this.Repository.RealTimeChangesDirectory, ADAConstants.CHANGESFILEEXTENTION, ADSnaps_Shared_functions.TryParseSnapshotDateTime);
			this.PerformFileRetention(this.Repository.RealTimeChangesDirectory, CollectionDataConstants.MDB_FILE_EXTENTION, ADSnaps_Shared_functions.TryParseSnapshotDateTime);
			this.PerformFileRetention(this.Repository.RealTimeChangesDirectory, CollectionDataConstants.XXX_FILE_EXTENTION, ADSnaps_Shared_functions.TryParseSnapshotDateTime);
			// Runs after the four directory passes, so the common retention step always comes
			// last.
			PerformCommonRetentionInternal();
		}
	}
}
