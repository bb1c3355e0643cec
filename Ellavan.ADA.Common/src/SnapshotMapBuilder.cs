/*
 * Wraps another map builder and forwards only the snapshot entries the matcher accepts; BuildMap
 * and Clear go straight to the wrapped builder.
 */
using Ellavan.ADA.Common.Snapshot;

internal sealed class SnapshotMapBuilder<T0> : IObjectPropertiesMapBuilder<T0>, IContentsStorage, ISnapshotMapDataStorage
{
	private readonly IObjectPropertiesMapBuilder<T0> innerBuilder;

	private readonly ISnapshotMatcher matcher;

	public SnapshotMapBuilder(IObjectPropertiesMapBuilder<T0> innerBuilder, ISnapshotMatcher matcher)
	{
		this.innerBuilder = innerBuilder;
		this.matcher = matcher;
	}

	public void Append(string path, long value)
	{
		SnapshotMapData snapshotMapData = SnapshotMapDataFactory.Create(path, value);
		Append(snapshotMapData, path);
	}

	public void Append(SnapshotMapData data, string path)
	{
		// Null data is dropped; the wrapped builder must also implement ISnapshotMapDataStorage,
		// or the cast throws InvalidCastException.
		if (data != null && matcher.Matches(data, path))
		{
			((ISnapshotMapDataStorage)innerBuilder).Append(data, path);
		}
	}

	public IObjectPropertiesStorageMap<T0> BuildMap()
	{
		return innerBuilder.BuildMap();
	}

	public void Clear()
	{
		innerBuilder.Clear();
	}
}
