/*
 * Loads server-level credentials the same way as the database collectors. It runs one command,
 * reads each row into a ServerCredentials and hands it to Writer's consumer. No database name is
 * involved.
 */
using System.Data;

using Ellavan.SQLA.Common.Helpers;
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Snapshot.Common;

internal class ServerCredentialsStore : CollectorBase<ServerCredentials>, ServerCollector, IDbLoadable
{
    public override SitObjectType ObjectKind => SitObjectType.ServerCredentials;

    protected override IDbCommand CreateCommand()
    {
        return Database.CreateServerCredentialsCommand();
    }

    protected override IDisposableConsumer<ServerCredentials> CreateConsumer()
    {
        return Writer.GetServerCredentialsConsumer();
    }

    protected override ServerCredentials ReadObject(IDataReader reader)
    {
        var result = new ServerCredentials();
        // The shared loader fills the name and other securable fields from two columns. The
        // identity column is read separately on the next line.
        SecurityLoader.LoadSecurableObject(result, FormatStrings.Get(1048348405), FormatStrings.Get(1048352479), reader, false);
        result.CredentialIdentity = SqlHelper.GetValue<string>(reader, FormatStrings.Get(1048348385));
        // The parent is the server, with Id 0, because credentials are not scoped to a database.
        result.ParentId = new ObjectId { Id = 0, Type = ObjectType.Server };
        // JoinParts adds no database prefix, unlike the database-scoped stores.
        result.Path = SecurityLoader.JoinParts(new []
        {
            FormatStrings.Get(1048352370),
            FormatStrings.Get(1048347586),
            result.Name
        });
        
        return result;
    }
}
