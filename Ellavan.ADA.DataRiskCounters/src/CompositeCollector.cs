/// <summary>
/// Runs the first collector, then, when a second exists, runs it too and stores its start value as
/// the first result's end. Label and kind come from the first collector, which therefore must not
/// be null.
/// </summary>
sealed class CompositeCollector : Collector
{
    private readonly Collector first;
    readonly Collector second;

    public CompositeCollector(Collector first, Collector second)
        : base(first.GetLabel(), first.GetKind())
    {
        this.first = first;
        this.second = second;
    }

    public override ContainerInfo Collect()
    {
        var info = this.first.Collect();

        if (this.second != null)
        {
            var other = this.second.Collect();

            info.SetEnd(other.GetStart());
        }

        return info;
    }
}
