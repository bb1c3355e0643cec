/*
 * Mutable holder for parsed counter settings: an enabled flag, a concurrency level, an interval
 * and a list of profile states that callers fill through the returned collection.
 */
using System.Collections.ObjectModel;

internal sealed class CounterSettings
{
    private bool enabled;
    private Concurrency level;
    private int interval;
    /// <summary>
    /// GetItems hands out this same instance, so callers add profiles to it directly.
    /// </summary>
    readonly Collection<ProfileState> items = new Collection<ProfileState>();

    public CounterSettings()
    {
    }

    public bool IsEnabled()
    {
        return this.enabled;
    }

    public void SetEnabled(bool value)
    {
        this.enabled = value;
    }

    public Concurrency GetLevel()
    {
        return this.level;
    }

    public void SetLevel(Concurrency value)
    {
        this.level = value;
    }

    public int GetInterval()
    {
        return this.interval;
    }

    public void SetInterval(int value)
    {
        this.interval = value;
    }

    public Collection<ProfileState> GetItems()
    {
        return this.items;
    }
}
