/*
 * Specializes ConfRepObjectIdCache so that every value its CreateObjectValue override produces
 * comes from the supplied builder. Each value carries the database id and name fixed at
 * construction, while the source and the nullable id pass through unchanged.
 */
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Upload.DataBase.ConfRep;

internal sealed class ConfRepObjectWriter : ConfRepObjectIdCache
{
    private ConfRepObjectBuilder builder;
    private int databaseId;
    private string databaseName;

    public ConfRepObjectWriter(BulkDataManager manager, ConfRepObjectBuilder builder, int databaseId, string databaseName)
        : base(manager)
    {
        this.builder = builder;
        this.databaseId = databaseId;
        this.databaseName = databaseName;
    }

    protected override IConfRepObjectValue2 CreateObjectValue(SecurableTarget source, int? id)
    {
        return this.builder.CreateKeyedValue(source, id, this.databaseId, this.databaseName);
    }
}
