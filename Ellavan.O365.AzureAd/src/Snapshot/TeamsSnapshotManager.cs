/*
 * Lays out where a teams snapshot keeps its files. Team, membership and ownership data files (.mf)
 * live in the data directory, and the id maps (.idm, .mbm) live in the maps directory. These file
 * names are public static fields shared by every instance, and each path getter joins one of them
 * to the matching directory. The private helpers create both folders and build map storages and
 * JSON serializers for the other part of this partial class.
 */
using System.IO;
using System.Collections.Generic;

using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Services.MapServices;
using Ellavan.O365.AzureAd.Snapshot.Converters;
using Ellavan.O365.AzureAd.Snapshot.Storages;

namespace Ellavan.O365.AzureAd.Snapshot
{
	public partial class TeamsSnapshotManager
	{
		private readonly string dataDirectory;
		private readonly string mapsDirectory;
		public static string TeamsDataFile = "Teams.mf";
		public static string TeamsIdMapFile = "TeamsIdMap.idm";
		public static string TeamsInternalIdMapFile = "TeamsInternalIdMap.idm";
		public static string TeamsMembershipDataFile = "TeamsMembership.mf";
		public static string TeamsOwnershipDataFile = "TeamsOwnership.mf";
		public static string TeamsMembershipIdMapFile = "TeamsMembershipIdMap.mbm";
		public static string TeamsOwnershipIdMapFile = "TeamsOwnershipIdMap.mbm";

		public TeamsSnapshotManager(string dataDirectory, string mapsDirectory = null)
		{
			this.dataDirectory = dataDirectory;
			// A null mapsDirectory puts the maps beside the data, so both folders are the same
			// path.
			this.mapsDirectory = mapsDirectory ?? this.dataDirectory;
		}

		/// <summary>
		/// Creates each folder only when it is missing; when both paths are equal the second check
		/// finds it already made.
		/// </summary>
		private void CreateDirectories()
		{
			if (!Directory.Exists(dataDirectory))
			{
				DirectoryInfo info = Directory.CreateDirectory(dataDirectory);
			}

			if (!Directory.Exists(mapsDirectory))
			{
				Directory.CreateDirectory(mapsDirectory);
			}
		}

		/* Paths */
		public string GetTeamsDataPath()
		{
			return Path.Combine(dataDirectory, TeamsDataFile);
		}

		public string GetIdMapPath()
		{
			return Path.Combine(mapsDirectory, TeamsIdMapFile);
		}

		public string GetInternalIdMapPath()
		{
			return Path.Combine(mapsDirectory, TeamsInternalIdMapFile);
		}

		public string GetTeamsMembershipDataPath()
		{
			return Path.Combine(dataDirectory, TeamsMembershipDataFile);
		}

		public string GetTeamsOwnershipDataPath()
		{
			return Path.Combine(dataDirectory, TeamsOwnershipDataFile);
		}

		public string GetMembershipIdMapPath()
		{
			return Path.Combine(mapsDirectory, TeamsMembershipIdMapFile);
		}

		public string GetOwnershipIdMapPath()
		{
			return Path.Combine(mapsDirectory, TeamsOwnershipIdMapFile);
		}

		/// <summary>
		/// Yields the three data files in order: teams, membership, ownership. The id map files are
		/// not included.
		/// </summary>
		public IEnumerable<string> GetAllDataFilesPaths()
		{
			yield return GetTeamsDataPath();
			yield return GetTeamsMembershipDataPath();
			yield return GetTeamsOwnershipDataPath();
		}

		/* Maps Storages */
		private static IObjectStorage<Dictionary<Key, List<long>>> GetMapsStorage<Key>(string source)
		{
			// Maps are read and written as binary dictionaries from a key to a list of longs,
			// using the extension defined by SnapshotMapManger.
			return new DefaultBinaryMapStorage<Key>(
				source,
				SnapshotMapManger.MapExtension);
		}

		private static ISerializer<T> GetSerializer<T>()
		{
			// Objects are turned into JSON text and wrapped in a text serializer.
			return new TextSerializer<T>(new JsonObjectTextConveter<T>());
		}
	}
}
