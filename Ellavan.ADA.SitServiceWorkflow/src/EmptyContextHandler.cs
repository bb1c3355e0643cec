/*
 * A read context source that returns a null handler and ignores any snapshot time it is given.
 */
using Ellavan.ADA.Common.Snapshot;
using System;

internal sealed class EmptyContextHandler : IReadContextSource
{
    public IReadContextHandler GetReadContextHandler()
    {
        return null;
    }

    public void SetSnapshotTime(DateTime snapshotTime)
    {
    }
}
