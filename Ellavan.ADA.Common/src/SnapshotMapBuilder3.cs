/*
 * Builds a Guid-keyed map of snapshot rows, where each row keeps only the position of its entry
 * and entries with no parsed data are skipped. BuildMap returns the live map, so a later Clear
 * also empties it for anyone holding it.
 */
using System;
using Ellavan.ADA.Common.Snapshot;

internal sealed class SnapshotMapBuilder3 : IObjectPropertiesMapBuilder<Guid>, IContentsStorage, ISnapshotMapDataStorage
{
	public void Append(string data, long position)
	{
		SnapshotMapData snapshotMapData = SnapshotMapDataFactory.Create(data, position);
		this.Append(snapshotMapData, data);
	}

	public void Append(SnapshotMapData mapData, string data)
	{
		if (mapData != null)
		{
			MapRow mapRow = default(MapRow);
			mapRow.Position = mapData.Position;
			this.map.AddRow(mapData.Guid, mapRow);
		}
	}

	public void Clear()
	{
		this.map.Clear();
	}

	public IObjectPropertiesStorageMap<Guid> BuildMap()
	{
		return this.map;
	}

	private ObjectPropertiesMap<Guid> map = new ObjectPropertiesMap<Guid>();
}
