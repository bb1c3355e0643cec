using System.Data;

using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Snapshot.Common;

internal sealed class RemoteServiceBindingStore : ObjectLoaderBase<RemoteServiceBinding>, DatabaseCollector, IDbLoadable
{
    public override SitObjectType GetObjectType()
    {
        return SitObjectType.RemoteServiceBinding;
    }

    protected override IDbCommand CreateCommand()
    {
        return Context.CreateRemoteServiceBindingsCommand(Database.Name);
    }

    protected override IDisposableConsumer<RemoteServiceBinding> CreateConsumer()
    {
        return Settings.GetRemoteServiceBindingConsumer();
    }

    protected override RemoteServiceBinding ReadEntity(IDataReader reader)
    {
        var result = new RemoteServiceBinding();
        // The path below ends with result.Name, so this load must stay ahead of it.
        SecurityLoader.LoadDatabaseObject(result, FormatStrings.Get(1048347377), reader, Database.MajorId);
        // The path is prefixed with the current database name, followed by two fixed segments and
        // the binding name.
        result.Path = SecurityLoader.JoinPrefixedParts(Database.Name, new []
        {
            FormatStrings.Get(1048354249), 
            FormatStrings.Get(1048347345), 
            result.Name
        });

        return result;
    }
}
