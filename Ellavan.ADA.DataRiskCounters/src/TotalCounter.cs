/// <summary>
/// Plain mutable holder for one long total, starting at zero.
/// </summary>
internal sealed class TotalCounter
{
    long total;

    public long GetTotal()
    {
        return this.total;
    }

    public void SetTotal(long total)
    {
        this.total = total;
    }
}
