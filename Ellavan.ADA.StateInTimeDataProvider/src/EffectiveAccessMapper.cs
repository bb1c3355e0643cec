/*
 * Converts an effective-access response into a permission entity. The entity gets one item per
 * permission resolved for each object-type entry in the response. Items for entries that belong to
 * a property set also receive the set's granted rights. ResolveNewFlag numbers responses through
 * an id assigner and flags the entity as new from the result. ApplyDescriptor copies a tracked
 * object's id onto an item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.DBReporting;
using Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions;
using Ellavan.Common.EffectiveAccess;

internal sealed class EffectiveAccessMapper
{
    private PermissionInfoProvider _permissionInfoProvider;

    private PropertySetInfoProvider _propertySetInfoProvider;

    /// <summary>
    /// Assigns a number per response across every call on this mapper, which is what ResolveNewFlag
    /// uses as the version.
    /// </summary>
    private IdAssigner<EffectiveAccessResponse> _responseIds = new IdAssigner<EffectiveAccessResponse>();

    public EffectiveAccessMapper(PropertySetInfoProvider propertySetInfoProvider, PermissionInfoProvider permissionInfoProvider)
    {
        _propertySetInfoProvider = propertySetInfoProvider;
        _permissionInfoProvider = permissionInfoProvider;
    }

    public PermissionEntity CreateAccessQuery(EffectiveAccessResponse response)
    {
        PermissionEntity entity = new PermissionEntity();
        entity.SetEffectiveResponse(response);
        entity.GetItems().AddRange(CreateItems(response, entity));
        return entity;
    }

    public void ApplyDescriptor(EntityWrapper entity, TrackedObject trackedObject)
    {
        entity.SetNumericId(trackedObject.Id());
    }

    public void ResolveNewFlag(PermissionEntity entity)
    {
        int version;
        // The assigner's boolean result becomes IsNew and its out number becomes the version.
        entity.IsNew = _responseIds.TryGetOrAdd(entity.GetEffectiveResponse(), out version);
        entity.SetVersion(version);
    }

    private List<EntityWrapper> CreateItems(EffectiveAccessResponse response, PermissionEntity entity)
    {
        List<EntityWrapper> items = new List<EntityWrapper>();
        // Property-set entries are indexed by object id; two property-set entries with the same id
        // make ToDictionary throw.
        Dictionary<Guid, ObjectTypeEffectiveAccess> propertySets = response.Entries.Where((ObjectTypeEffectiveAccess a) => a.ObjectType.Level == ObjectTypeLevel.PropertySet).ToDictionary((ObjectTypeEffectiveAccess a) => a.ObjectType.ObjectId);
        foreach (ObjectTypeEffectiveAccess entry in response.Entries)
        {
            foreach (PermissionInfo info in _permissionInfoProvider.Resolve(entry))
            {
                Guid key = info.Guid;
                if (entry.ObjectType.Level == ObjectTypeLevel.Object)
                {
                    // Object-level entries always use the empty GUID as key, whatever GUID the
                    // permission info carries.
                    key = Guid.Empty;
                }
                EntityWrapper item = new EntityWrapper(entity);
                item.SetOrdinal(entry.GrantedAccessMask);
                item.SetKey(key);
                item.SetName(info.Name);
                item.SetObjectType(info.Type);
                // Rights are merged by OR: an entry mask of 0x10 in a set whose mask is 0x20 gives
                // an ordinal of 0x30.
                if (_propertySetInfoProvider.IsPartOfPropertySet(entry, out var schemaGuid) && propertySets.TryGetValue(schemaGuid, out var propertySet))
                {
                    item.SetOrdinal(item.GetOrdinal() | propertySet.GrantedAccessMask);
                }
                items.Add(item);
            }
        }
        return items;
    }
}
