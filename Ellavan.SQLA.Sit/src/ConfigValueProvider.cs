/*
 * Supplies option values to the import from a ConfRepObjectBuilder: the base gets a null id, the
 * bulk data manager and session tokens, while the builder, type major id and type name are kept so
 * FindValue can pass them with each key.
 */
using System.Collections.Generic;
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Upload.DataBase.ConfRep;

internal sealed class ConfigValueProvider : ImportContext
{
    protected ConfRepObjectBuilder Location;
    protected int TypeMajorId;
    protected string TypeName;

    public ConfigValueProvider(ConfRepObjectBuilder location, BulkDataManager valueManager, IDictionary<int, SessionToken> searchManagers, int typeMajorId, string typeName)
        : base(default(int?), valueManager, searchManagers)
    {
        this.Location = location;
        this.TypeMajorId = typeMajorId;
        this.TypeName = typeName;
    }

    protected override IConfRepObjectValue2 FindValue(SettingsSource key)
    {
        return this.Location.CreateOptionValue(key, this.TypeMajorId, this.TypeName);
    }
}
