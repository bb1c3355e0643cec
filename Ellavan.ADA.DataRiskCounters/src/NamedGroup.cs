/*
 * A group with a name fixed at construction, whose TotalCounter list is a live collection that
 * callers add to and read directly.
 */
using System.Collections.ObjectModel;

sealed class NamedGroup
{
    readonly Collection<TotalCounter> items = new Collection<TotalCounter>();
    readonly string name;

    public NamedGroup(string name)
    {
        this.name = name;
    }

    public Collection<TotalCounter> GetItems()
    {
        return this.items;
    }

    public string GetName()
    {
        return this.name;
    }
}
