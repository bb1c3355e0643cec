/*
 * Fills the object-id cache with values from the given ConfRepObjectBuilder2, which builds each
 * value from a target and an optional snapshot id.
 */
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Upload.DataBase.ConfRep;

internal sealed class ConfRepObjectFactory : ConfRepObjectIdCache
{
    private ConfRepObjectBuilder2 builder;

    public ConfRepObjectFactory(BulkDataManager dataManager, ConfRepObjectBuilder2 builder)
        : base(dataManager)
    {
        this.builder = builder;
    }

    protected override IConfRepObjectValue2 CreateObjectValue(SecurableTarget target, int? snapshotId)
    {
        return this.builder.BuildOptionalIdObject(target, snapshotId);
    }
}
