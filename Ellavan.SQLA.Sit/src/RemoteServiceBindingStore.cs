/*
 * Loads the remote service bindings of one database. CreateCommand builds the query from the
 * current database's name, ReadObject turns each reader row into a RemoteServiceBinding, and
 * CreateConsumer takes the sink for the results from Writer.
 */
using System.Data;

using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Snapshot.Common;

internal sealed class RemoteServiceBindingStore : ObjectLoaderBase<RemoteServiceBinding>, DatabaseCollector, IDbLoadable
{
    public override SitObjectType ObjectKind => SitObjectType.RemoteServiceBinding;

    protected override IDbCommand CreateCommand()
    {
        return Database.CreateRemoteServiceBindingsCommand(DbObject.Name);
    }

    protected override IDisposableConsumer<RemoteServiceBinding> CreateConsumer()
    {
        return Writer.GetRemoteServiceBindingConsumer();
    }

    protected override RemoteServiceBinding ReadObject(IDataReader reader)
    {
        var result = new RemoteServiceBinding();
        // The shared loader fills the common database-object fields from the row, and
        // DbObject.MajorId ties the binding to its database.
        SecurityLoader.LoadDatabaseObject(result, FormatStrings.Get(1048347377), reader, DbObject.MajorId);
        // The path is the database name, then two fixed segments, then the binding name that the
        // loader just read.
        result.Path = SecurityLoader.JoinPrefixedParts(DbObject.Name, new []
        {
            FormatStrings.Get(1048354249), 
            FormatStrings.Get(1048347345), 
            result.Name
        });

        return result;
    }
}
