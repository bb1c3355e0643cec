/*
 * Adapts a PermissionEntity to the Entity base. IsNew and the record count are read through from
 * the wrapped entity. Numeric id, name, ordinal, key and object type are fields held only by the
 * wrapper, which keep their defaults until set.
 */
using System;

using Ellavan.ADA.Common.DBReporting;
using Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions;

internal sealed class EntityWrapper : Entity
{
    private PermissionEntity request;
    private long numericId;
    private string name;
    private int ordinal;
    private Guid key;
    private SchemaObjectType objectType;

    public EntityWrapper(PermissionEntity permissionEntity)
    {
        this.request = permissionEntity;
    }

    public override bool IsNew => this.request.IsNew;

    public long GetNumericId() => this.numericId;

    public void SetNumericId(long value) => this.numericId = value;

    public string GetName() => this.name;

    public void SetName(string value) => this.name = value;

    /// <summary>
    /// The record count is the wrapped entity's version number, not a stored count.
    /// </summary>
    public long GetRecordCount() => this.request.GetVersion();

    public int GetOrdinal() => this.ordinal;

    public void SetOrdinal(int value) => this.ordinal = value;

    public Guid GetKey() => this.key;

    public void SetKey(Guid value) => this.key = value;

    public SchemaObjectType GetObjectType() => this.objectType;

    public void SetObjectType(SchemaObjectType value) => this.objectType = value;
}
