using Ellavan.ADA.Common.Snapshot;
using Ellavan.Common.Services.IO;
using Ellavan.Common.Services.Threading;
using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// Base class for readers that should obtain specific information from legacy (7.1.2 and earlier) snapshot files.
/// </summary>
internal abstract class SnapshotMapReaderBase : ISnapshotMapProvider
{
    private PositionableStreamReader _Stream;
    private readonly ICancellationToken _CancellationToken;

    /// <summary>
    /// When overridden in a derived class, creates an instance of <see cref="SnapshotMapData"/> containing information about currently read line and its position.
    /// </summary>
    /// <param name="line">Line that was read from the snapshot file.</param>
    /// <param name="position">Position where the line begins.</param>
    /// <returns>A <see cref="SnapshotMapData"/> instance which contains aforementioned information, or <c>null</c> if the provided information was not sufficient for the instance to be created.</returns>
    protected abstract SnapshotMapData ParseSnapshotLine(string line, long position);

    /// <summary>
    /// Initializes a new instance of the <see cref="SnapshotMapReaderBase" /> class.
    /// </summary>
    /// <param name="stream">Stream to read the snapshot file from.</param>
    /// <param name="cancellationToken">Object that allows cancelling the reading if there is such a necessity.</param>
    protected SnapshotMapReaderBase(PositionableStreamReader stream, ICancellationToken cancellationToken = null)
    {
        _Stream = stream;
        _CancellationToken = cancellationToken;
    }

    /// <summary>
    /// Reads snapshot file and extracts the required information.
    /// </summary>
    /// <returns>Dictionary containing the extracted information.</returns>
    public IDictionary<System.Guid, SnapshotMapData> GetSnapshotMaps()
    {
        Dictionary<System.Guid, SnapshotMapData> result = new Dictionary<System.Guid, SnapshotMapData>();
        _Stream.Position = 0;
        while (!_Stream.EndOfStream)
        {
            if (null != _CancellationToken && _CancellationToken.IsCancellationRequested)
            {
                throw new System.OperationCanceledException($"Cancellation requested");
            }
            long lineStart = _Stream.Position;
            string line = _Stream.ReadLine();
            SnapshotMapData mapData = ParseSnapshotLine(line, lineStart);
            if (null != mapData)
            {
                if (result.ContainsKey(mapData.Guid))
                {
                    Trace.TraceWarning("Found multiple objects in snapshot with GUID {0}.", mapData.Guid);
                }
                result[mapData.Guid] = mapData;
            }
        }
        return result;
    }

}
