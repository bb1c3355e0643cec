/*
 * Immutable record pairing a Guid with a name and a description. The constructor stores the three
 * values without checks, and read-only properties return them.
 */
using System;

public class ManagedObjectTypeGuid
{
    private Guid guid;
    private string name;
    private string description;

    public ManagedObjectTypeGuid(Guid guid, string name, string description)
    {
        this.guid = guid;
        this.name = name;
        this.description = description;
    }

    public Guid Guid
    {
        get
        {
            return this.guid;
        }
    }

    public string Name
    {
        get
        {
            return this.name;
        }
    }

    public string Description
    {
        get
        {
            return this.description;
        }
    }
}
