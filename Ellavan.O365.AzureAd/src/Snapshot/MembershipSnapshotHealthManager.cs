/*
 * Decides whether membership collection for a snapshot has to run again. It reads the saved
 * collection metadata first, then, when asked, checks each collected group type's membership file
 * and its ID map file on disk. The verdict is traced when traceResult is set and returned to the
 * caller.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Ellavan.AuditCore.ConfigServer;
using Ellavan.AuditCore.Node;
using Ellavan.Common;
using Ellavan.O365.AzureAd.Snapshot;

namespace Ellavan.O365.AzureAd.Snapshot
{
	public class MembershipSnapshotHealthManager
	{
		private readonly string membershipDirectory;
		private readonly string metaDataDirectory;
		private readonly MembershipSnapshotManager membershipSnapshotManager;
		private readonly IEnumerable<GroupType> collectingGroups;
		private readonly bool traceResult;

		public MembershipSnapshotHealthManager(string membershipDirectory, string metaDataDirectory,
			IEnumerable<GroupType> collectingGroups = null, bool traceResult = true)
		{
			this.membershipDirectory = membershipDirectory;
			this.metaDataDirectory = metaDataDirectory;
			this.traceResult = traceResult;
			membershipSnapshotManager = new MembershipSnapshotManager(this.membershipDirectory, this.metaDataDirectory);
			// With no group types given, the default list from AzureAdMembershipCollector is
			// copied; a given sequence is likewise copied into a new list, so it is enumerated
			// once here.
			if (collectingGroups == null)
			{
				this.collectingGroups =
					new List<GroupType>(AzureAdMembershipCollector.CollectingGroups);
			}
			else
			{
				this.collectingGroups = new List<GroupType>(collectingGroups);
			}
		}

		/// <summary>
		/// Returns true when membership counts as collected; passing false for checkMaps limits the
		/// check to the metadata.
		/// </summary>
		public bool CheckHealth(bool checkMaps = true)
		{
			var result = IsHealthy(checkMaps);
			TraceResult(result);
			return result;
		}

		private void TraceResult(bool result)
		{
			if (traceResult)
			{
				if (result)
				{
					Trace.TraceInformation("Membership for {0} snapshot is collected.", membershipDirectory ?? string.Empty);
				}
				else
				{
					Trace.TraceInformation("Membership for {0} snapshot is not collected. Membership collection will start for this snapshot.",
						membershipDirectory ?? string.Empty);
				}
			}
		}

		private bool IsHealthy(bool checkMaps)
		{
			MembershipCollectionMetadataManager metadataManager = new MembershipCollectionMetadataManager(metaDataDirectory);
			var metadata = metadataManager.Load();
			// Load reports Failed when the metadata file cannot be loaded, so a missing file also
			// makes the snapshot unhealthy.
			if (metadata.CollectionResult == CollectionResult.Failed)
			{
				return false;
			}

			if (checkMaps)
			{
				foreach (var group in collectingGroups)
				{
					var membershipFile = membershipSnapshotManager.CreateFilePath(group);
					// A missing or empty membership file is not a failure, and that group type is
					// simply skipped; only a usable membership file without a usable map fails,
					// for example a non-empty membership file beside a zero-length map file
					// returns false.
					if (!CheckFile(membershipFile))
					{
						continue;
					}

					var mapFile = membershipSnapshotManager.CreateIdMapFilePath(group);
					if (!CheckFile(mapFile))
					{
						return false;
					}
				}
			}

			return true;
		}

		private bool CheckFile(string mapFile)
		{
			// A file counts as usable only when it exists and its length is above zero.
			if (!File.Exists(mapFile))
			{
				Trace.TraceInformation(
					"Membership collection health check unsuccessful. Map file: {0} is not exist. Membership collection will be started",
					mapFile ?? string.Empty);
				return false;
			}

			var length = new FileInfo(mapFile).Length;
			if (length == 0)
			{
				Trace.TraceInformation(
					"Membership collection health check unsuccessful. Map file: {0} is empty. Membership collection will be started",
					mapFile ?? string.Empty);
				return false;
			}

			return true;
		}
	}
}
