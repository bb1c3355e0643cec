/*
 * Loads the server's own record into the shared Server object. CreateCommand and CreateConsumer
 * supply the server query and its consumer. ReadObject copies the name, machine name and version,
 * and fixes the path, MajorId and owner. It then runs a second query, GetServerInfo, whose
 * configuration rows set two boolean flags. The cancellation token is checked after each of those
 * rows is read.
 */
using Ellavan.SQLA.Common.Helpers;
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Snapshot.Common;
using System;
using System.Data;

using SitServer = Ellavan.SQLA.Sit.ObjectModel.Server;

internal sealed class ServerDataLoader : CollectorBase<SitServer>, ServerCollector, IDbLoadable
{
    // The name column, lost with the rest of the class (the others are named "MachineName" and
    // "Version").
    private const string cs_Name = "Name";

    public override SitObjectType ObjectKind => SitObjectType.Server;

    protected override IDbCommand CreateCommand()
    {
        return Database.GetServer();
    }
    protected override IDisposableConsumer<SitServer> CreateConsumer()
    {
        return Writer.GetServerConsumer();
    }
    /// <summary>
    /// Fills and returns the shared Server rather than a new object, so each record overwrites
    /// the previous one.
    /// </summary>
    protected override SitServer ReadObject(IDataReader reader)
    {
        Server.Name = reader.GetValue<string>(cs_Name);
        Server.MachineName = reader.GetValue<string>("MachineName");
        // Version.Parse needs a dotted numeric string, such as "15.0.2000.5", and throws on
        // anything else.
        Server.Version = Version.Parse(reader.GetValue<string>("Version"));
        // The server sits at the root of the path tree, so its path is simply its name.
        Server.Path = Server.Name;
        Server.MajorId = 0;
        Server.Owner = 1; // sa

        __ParseServerInfo(Server);
        return Server;
    }

    private void __ParseServerInfo(SitServer sitServer)
    {
        // Both flags are reset before the query, so a missing configuration row means false. This
        // also keeps earlier reads of the shared Server from carrying over.
        sitServer.ContainedDatabaseAuthentication = false;
        sitServer.CommonCriteriaComplianceEnabled = false;

        // Both the command and its reader are disposed when the loop ends or when cancellation
        // throws.
        using (var command = Database.GetServerInfo())
        using (var reader = command.ExecuteReader())
        {
            while (reader.Read())
            {
                Cancellation.ThrowIfCancellationRequested();
                __ParseServerInfo(sitServer, reader);
            }
        }
    }
    private void __ParseServerInfo(SitServer sitServer, IDataReader reader)
    {
        string configuration = reader.GetValue<string>("Configuration");
        // Only these two configuration names are used; any other row is skipped.
        switch (configuration)
        {
            case "contained database authentication":
                {
                    int value = reader.GetValue<int>("Value");
                    // The flag is true for any nonzero Value, such as 1, and false for 0.
                    sitServer.ContainedDatabaseAuthentication = value != 0;
                }
                break;

            case "common criteria compliance enabled":
                {
                    int value = reader.GetValue<int>("Value");
                    sitServer.CommonCriteriaComplianceEnabled = value != 0;
                }
                break;
        }
    }
}
