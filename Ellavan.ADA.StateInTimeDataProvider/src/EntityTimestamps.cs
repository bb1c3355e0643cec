/*
 * Holds three long tick values behind get and set method pairs. The First, Second and Third
 * accessors read and write the fields named ObjectId, AccessMaskId and PropertyValueId, with no
 * checks or conversion.
 */
using Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions;

internal sealed class EntityTimestamps: Entity
{
    private long ObjectId;
    private long AccessMaskId;
    private long PropertyValueId;

    public long GetFirstTicks()
    {
        return ObjectId;
    }

    public void SetFirstTicks(long value)
    {
        ObjectId = value;
    }

    public long GetSecondTicks()
    {
        return AccessMaskId;
    }

    public void SetSecondTicks(long value)
    {
        AccessMaskId = value;
    }

    public long GetThirdTicks()
    {
        return PropertyValueId;
    }

    public void SetThirdTicks(long value)
    {
        PropertyValueId = value;
    }
}
