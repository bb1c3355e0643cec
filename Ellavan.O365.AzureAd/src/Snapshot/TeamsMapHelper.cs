/*
 * Builds file-backed maps for the Teams part of a snapshot. CreateGroupMaps returns the creators
 * used while groups are written: a single one that keys each group by its ObjectId as a Guid and
 * only maps groups that TeamsGroupFilter accepts. The GetMap overloads open maps over data already
 * dumped to snapshotInfo.Path. They name the map file from the snapshot directory, a folder built
 * from SnapshotTime, the "TeamsGroups" prefix and the given suffix.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ellavan.Auditing.Services.MapServices;
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Time;

namespace Ellavan.O365.AzureAd.Snapshot
{
	class TeamsMapHelper
	{
		public static readonly string TeamGroupMapName = "TeamsGroups";
		public static readonly string ObjectIdMapSuffix = SnapshotObjectIdMapProvider.ObjectIdMapSuffix;

		public static IEnumerable<IMapCreator<IGraphGroup>> CreateGroupMaps(string snapshotTeamsDirectory)
		{
			var result = new List<IMapCreator<IGraphGroup>>();

			result.Add(GetGroupIdMapCreator(snapshotTeamsDirectory));


			return result;
		}

		public static IFileDataMap<TKey, T> GetMap<TKey,T>(AzureSnapshotInfo snapshotInfo,
			Func<string, T> converterFunction,
			string mapNameSuffix)
		{
			// The plain conversion function is wrapped in an IObjectTextConverter so both
			// overloads share one path.
			return GetMap<TKey, T>(snapshotInfo, new ObjectTextConverterWrap<T>(converterFunction, null), mapNameSuffix);
		}

		public static IFileDataMap<TKey, T> GetMap<TKey,T>(AzureSnapshotInfo snapshotInfo,
			IObjectTextConverter<T> converter,
			string mapNameSuffix)
		{
			var nameWithoutExtension = 
				SnapshotMapManger.GenerateMapName(
					Path.Combine(
						snapshotInfo.SnapshotDirectory,
						DateTimeFunctions.DateTimeToUtcUnderscoreStringWithoutMs(snapshotInfo.SnapshotTime)),
					TeamGroupMapName,
					mapNameSuffix);

			var mapCreator = new DumpMapProvider
				<TKey, T>(snapshotInfo.Path,
						SnapshotMapManger.GetSerializer<T>(converter),
						SnapshotMapManger.GetMapStorage<TKey>(nameWithoutExtension));

			return mapCreator.GetFilePositionDataMap();
		}


		private static IMapCreator<IGraphGroup> GetGroupIdMapCreator(string snapshotTeamsDirectory)
		{
			#region Type declaration

			// new Guid(string) throws FormatException for an ObjectId that is not in Guid form.
			Func<IGraphGroup, Guid> keyDelegate = (group) => new Guid(group.ObjectId);

			#endregion

			return GetMapCreatorExt<Guid>(snapshotTeamsDirectory, keyDelegate, ObjectIdMapSuffix);
		}

		/// <summary>
		/// Unlike GetMap, this adds no timestamp folder; the name is built directly under the given
		/// directory.
		/// </summary>
		private static string GetMapName(string snapshotTeamsDirectory, string mapNameSuffix)
		{
			return SnapshotMapManger.GenerateMapName(
				snapshotTeamsDirectory,
				TeamGroupMapName,
				mapNameSuffix);
		}

		private static IMapCreator<IGraphGroup> GetMapCreatorExt<Key>(string snapshotDirectory,
			Func<IGraphGroup, Key> keyDelegate,
			string mapNameSuffix)
		{
			var nameWithoutExtension = GetMapName(snapshotDirectory, mapNameSuffix);

			var mapCreator = new MapCreator<Key, IGraphGroup>(keyDelegate, SnapshotMapManger.GetMapStorage<Key>(nameWithoutExtension));

			// Groups that TeamsGroupFilter rejects never reach the underlying map.
			return new FilteredMapCreator<IGraphGroup>(mapCreator, new TeamsGroupFilter());
		}
	}
}
