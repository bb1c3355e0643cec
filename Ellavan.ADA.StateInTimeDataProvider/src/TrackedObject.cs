/*
 * Holds a tracked object's id, GUID, schema type and name, each read and written through paired
 * getter and setter methods.
 */
using System;
using Ellavan.ADA.Common.DBReporting;
using Entity = Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions.Entity;

internal sealed class TrackedObject : Entity
{
    /// <summary>
    /// Stays 0 until ObjectTracker.Register numbers the object; that tracker reads 0 as unnumbered.
    /// </summary>
    private long id;
    private Guid objectGuid;
    private SchemaObjectType objectType;
    private string name;

    public long Id()
    {
        return id;
    }

    public void Id(long value)
    {
        id = value;
    }

    public Guid ObjectGuid()
    {
        return objectGuid;
    }

    public void ObjectGuid(Guid value)
    {
        objectGuid = value;
    }

    public SchemaObjectType ObjectType()
    {
        return objectType;
    }

    public void ObjectType(SchemaObjectType value)
    {
        objectType = value;
    }

    public string Name()
    {
        return name;
    }

    public void Name(string value)
    {
        name = value;
    }
}
