/*
 * Turns access entries into three-number rows for an effective-permissions table.
 * EffectivePermissionsMapper fills an EntityTimestamps with a principal id, the entry's access
 * mask and the permission's version. EffectivePermissionsRowWriter then formats those three
 * numbers as strings and appends them to the collector the registry holds for the
 * SubjectsOnObjectsMap schema. IdAssigner hands out sequential ids per distinct key, and
 * ListChecks offers a null-checked emptiness test.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Ellavan.ADA.Common;
using Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions;
using Entity = Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions.Entity;

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
internal static class ListChecks
{
    /// <summary>
    /// Throws ArgumentNullException for a null list rather than treating it as empty; otherwise
    /// true only when the list holds at least one item.
    /// </summary>
    internal static bool HasElements<T>(List<T> listSource)
    {
        if (listSource == null)
        {
            throw new ArgumentNullException();
        }

        return listSource.Count != 0;
    }
}

/// <summary>
/// Gives each distinct key a sequential int id, the first being 1 because lastId starts at 0; the
/// optional comparer decides which keys count as the same.
/// </summary>
internal sealed class IdAssigner<T>
{
    private readonly Dictionary<T, int> ids;
    private int lastId;

    public IdAssigner()
    {
        ids = new Dictionary<T, int>();
    }

    public IdAssigner(IEqualityComparer<T> comparer)
    {
        ids = new Dictionary<T, int>(comparer);
    }

    private Dictionary<T, int> Ids()
    {
        return ids;
    }

    private int LastId()
    {
        return lastId;
    }

    private void LastId(int value)
    {
        lastId = value;
    }

    /// <summary>
    /// Returns true only when the key was new, and either way value holds its id; for example, keys
    /// a, b, a give ids 1, 2, 1 and results true, true, false.
    /// </summary>
    public bool TryGetOrAdd(T key, out int value)
    {
        if (Ids().TryGetValue(key, out value))
        {
            return false;
        }

        value = AddNew(key);
        return true;
    }

    public bool TryGetOrAdd(T key)
    {
        if (Ids().ContainsKey(key))
        {
            return false;
        }

        AddNew(key);
        return true;
    }

    /// <summary>
    /// The counter is bumped before the key is stored, so the first key gets 1, not 0.
    /// </summary>
    private int AddNew(T key)
    {
        int id = LastId() + 1;
        LastId(id);
        Ids().Add(key, id);
        return LastId();
    }
}

internal sealed class EffectivePermissionsRowWriter : ITableColumnsProvider
{
    /// <summary>
    /// Shared by every instance: three Int32 columns, in the same order as the three values
    /// WriteRow emits.
    /// </summary>
    private static readonly TableColumnsContainer tableColumns;

    static EffectivePermissionsRowWriter()
    {
        tableColumns = new TableColumnsContainer(new ColumnDataType[]
        {
            new ColumnDataType(ResourceStrings.GetString(-655393387), DataType.Int32),
            new ColumnDataType(ResourceStrings.GetString(-655393633), DataType.Int32),
            new ColumnDataType(ResourceStrings.GetString(-655396307), DataType.Int32)
        });
    }

    public void WriteRow(EntityTimestamps entity, ObjectTypeRegistry registry)
    {
        EffectivePermissionsSchema schema = EffectivePermissionsSchema.SubjectsOnObjectsMap;
        // The collector is looked up by the schema's name, so rows from every call go to the same
        // collector for that schema.
        DataRowCollector collector = registry.GetOrCreate(schema.ToString());
        // The index order must match the column order declared in the static constructor: first,
        // second, then third ticks.
        string[] values = new string[3];
        values[0] = entity.GetFirstTicks().ToString();
        values[1] = entity.GetSecondTicks().ToString();
        values[2] = entity.GetThirdTicks().ToString();
        collector.AddRow(new DataRowContainer(values));
    }

    public TableColumnsContainer GetTableColumns()
    {
        return tableColumns;
    }
}

internal sealed class EffectivePermissionsMapper
{
    private SidIdAllocator sidIdAllocator;

    public EffectivePermissionsMapper(SidIdAllocator sidIdAllocator)
    {
        this.sidIdAllocator = sidIdAllocator;
    }

    public EntityTimestamps CreateEntry()
    {
        return new EntityTimestamps();
    }

    /// <summary>
    /// The first slot gets 0 when there is no SID, so the allocator is only asked for an id when a
    /// SID exists.
    /// </summary>
    public void Populate(EntityTimestamps entry, SecurityIdentifier sid, AccessEntry accessEntry, PermissionEntity permission)
    {
        entry.SetSecondTicks(accessEntry.AccessMask());
        entry.SetThirdTicks(permission.GetVersion());
        long principalId = 0L;
        if (sid != null)
        {
            principalId = sidIdAllocator.GetOrAssignId(sid);
        }

        entry.SetFirstTicks(principalId);
    }
}

/// <summary>
/// Holds one access entry: the trustee object, its principal id and the access mask that Populate
/// copies into a row.
/// </summary>
internal sealed class AccessEntry : Entity
{
    private ADObject trustee;
    private long principalId;
    private long accessMask;

    public ADObject Trustee()
    {
        return trustee;
    }

    public void Trustee(ADObject value)
    {
        trustee = value;
    }

    public long PrincipalId()
    {
        return principalId;
    }

    public void PrincipalId(long value)
    {
        principalId = value;
    }

    public long AccessMask()
    {
        return accessMask;
    }

    public void AccessMask(long value)
    {
        accessMask = value;
    }
}
