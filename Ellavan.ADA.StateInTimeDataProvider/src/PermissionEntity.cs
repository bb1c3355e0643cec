/*
 * Holds one object's baseline EffectiveAccessResponse and a long read and set through GetVersion
 * and SetVersion. It also holds a collection of EntityWrapper items.
 */
using Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions;
using Ellavan.Common.EffectiveAccess;
using System.Collections.ObjectModel;

internal sealed class PermissionEntity: Entity
{
    private EffectiveAccessResponse defaultPermissions;
	private long StateInTimeFileId;
    /// <summary>
    /// The collection is readonly and GetItems returns this same instance, so callers fill and read
    /// it in place.
    /// </summary>
    private readonly Collection<EntityWrapper> permissions = new Collection<EntityWrapper> ();

    internal EffectiveAccessResponse GetEffectiveResponse()
    {
        return defaultPermissions;
    }
    internal void SetEffectiveResponse(EffectiveAccessResponse response)
    {
        defaultPermissions = response;
    }

    public Collection<EntityWrapper> GetItems() =>
        permissions;

    public long GetVersion()
    {
        return StateInTimeFileId;
    }

    public void SetVersion(long value)
    {
        StateInTimeFileId = value;
    }
}
