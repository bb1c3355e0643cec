/*
 * Plain holder for the descriptive values of one effective-permissions result: schema, name, id,
 * group id and timestamp. Each value is read and written through a get/set pair that does no
 * checking.
 */
using Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions;
using System;

internal sealed class EffectivePermissionsMetadata
{
    private EffectivePermissionsSchema schema;
    /// <summary>
    /// Each field keeps its type's default value until its setter runs, so the name reads as null
    /// before SetName is called.
    /// </summary>
    private string name;
    private Guid id;
    private Guid groupId;
    private DateTime timestamp;
    public EffectivePermissionsSchema GetSchema()
    {
        return schema;
    }
    public void SetSchema(EffectivePermissionsSchema value)
    {
        schema = value;
    }
    public string GetName()
    {
        return name;
    }
    public void SetName(string value)
    {
        name = value;
    }
    public Guid GetId()
    {
        return id;
    }
    public void SetId(Guid value)
    {
        id = value;
    }
    public Guid GetGroupId()
    {
        return groupId;
    }
    public void SetGroupId(Guid value)
    {
        groupId = value;
    }
    public DateTime GetTimestamp()
    {
        return timestamp;
    }
    public void SetTimestamp(DateTime value)
    {
        timestamp = value;
    }
}
