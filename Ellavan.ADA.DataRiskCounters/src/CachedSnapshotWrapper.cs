/// <summary>
/// Wraps another Collector so its Collect result is fetched once and reused on later calls; a null
/// result is not kept, so the next call asks the inner collector again.
/// </summary>
internal sealed class CachedSnapshotWrapper : Collector
{
    private ContainerInfo _cachedInfo;
    private Collector _inner;

    public CachedSnapshotWrapper(Collector inner)
        : base(inner.GetLabel(), inner.GetKind())
    {
        _inner = inner;
    }

    public override ContainerInfo Collect()
    {
        if (_cachedInfo == null)
        {
            _cachedInfo = _inner.Collect();
        }

        return _cachedInfo;
    }
}
