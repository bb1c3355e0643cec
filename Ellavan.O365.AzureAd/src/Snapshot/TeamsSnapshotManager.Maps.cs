// The lost half of TeamsSnapshotManager: the writers of a teams snapshot (each data file with the
// id maps its readers open) and the maps that read it back, over the paths, map storages and JSON
// serializer of the other half.
using System;
using System.Collections.Generic;
using Ellavan.Auditing.Services.MapServices;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;

namespace Ellavan.O365.AzureAd.Snapshot
{
	public partial class TeamsSnapshotManager
	{
		/// <summary>Teams, indexed by object id and by internal id.</summary>
		public ITransactionalWriter<Team> CreateTeamWriter()
		{
			CreateDirectories();
			var maps = new List<IMapCreator<Team>>
			{
				new MapCreator<Guid, Team>(t => t.ObjectId, GetMapsStorage<Guid>(GetIdMapPath())),
				new MapCreator<string, Team>(t => t.InternalId, GetMapsStorage<string>(GetInternalIdMapPath()))
			};
			return new MultiMapedDumpTransactionaWriter<Team>(GetTeamsDataPath(), GetSerializer<Team>(), maps);
		}

		public ITransactionalWriter<TeamMembership> CreateTeamMembershipWriter()
		{
			return CreateMembershipWriter(GetTeamsMembershipDataPath(), GetMembershipIdMapPath());
		}

		public ITransactionalWriter<TeamMembership> CreateTeamOwnershipWriter()
		{
			return CreateMembershipWriter(GetTeamsOwnershipDataPath(), GetOwnershipIdMapPath());
		}

		public IFileDataMap<Guid, Team> GetIdMap()
		{
			return GetMap<Guid, Team>(GetIdMapPath(), GetTeamsDataPath());
		}

		public IFileDataMap<string, Team> GetInternalIdMap()
		{
			return GetMap<string, Team>(GetInternalIdMapPath(), GetTeamsDataPath());
		}

		public IFileDataMap<Guid, TeamMembership> GetMembershipIdMap()
		{
			return GetMap<Guid, TeamMembership>(GetMembershipIdMapPath(), GetTeamsMembershipDataPath());
		}

		public IFileDataMap<Guid, TeamMembership> GetOwnershipIdMap()
		{
			return GetMap<Guid, TeamMembership>(GetOwnershipIdMapPath(), GetTeamsOwnershipDataPath());
		}

		private ITransactionalWriter<TeamMembership> CreateMembershipWriter(string dataPath, string mapPath)
		{
			CreateDirectories();
			var maps = new List<IMapCreator<TeamMembership>>
			{
				new MapCreator<Guid, TeamMembership>(m => m.ObjectId, GetMapsStorage<Guid>(mapPath))
			};
			return new MultiMapedDumpTransactionaWriter<TeamMembership>(dataPath, GetSerializer<TeamMembership>(), maps);
		}

		private static IFileDataMap<TKey, T> GetMap<TKey, T>(string mapPath, string dataPath)
		{
			Dictionary<TKey, List<long>> map;
			using (var storage = GetMapsStorage<TKey>(mapPath))
			{
				map = storage.Read() ?? new Dictionary<TKey, List<long>>();
			}

			return new FileDataMap<TKey, T>(map, dataPath, GetSerializer<T>(), new CollectionHandlerStub<T>());
		}
	}
}
