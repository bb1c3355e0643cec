/*
 * Narrows the snapshots known to the wrapped SnapshotInformationManager to those whose teams data
 * file exists on disk. Each read of Snapshots rebuilds the list, and it creates a
 * TeamsSnapshotManager for each snapshot's teams directory only to get the data path. Snapshots
 * without that file are logged and skipped.
 */
using System.Collections.Generic;
using System.IO;
using Ellavan.O365.AzureAd.Snapshot;

namespace Ellavan.O365.AzureActivityDataProvider.Teams
{
	public class TeamsSnapshotInformationManager
	{
		private readonly SnapshotInformationManager snapshotInformationManager;

		public TeamsSnapshotInformationManager(SnapshotInformationManager manager)
		{
			snapshotInformationManager = manager;
		}

		public IEnumerable<SnapshotInformation> Snapshots
		{
			get
			{
				var list = new List<SnapshotInformation>();
				foreach (var info in snapshotInformationManager.Snapshots)
				{
					var manager = new TeamsSnapshotManager(SnapshotRepositoryPathManager.GetTeamsDirectory(info), null);
					if (File.Exists(manager.GetTeamsDataPath()))
					{
						list.Add(info);
					}
					else
					{
						System.Diagnostics.Trace.TraceWarning($"Skipping snapshot {info.Name} because of incomplete backup.");
					}
				}
				return list;
			}
		}
	}
}
