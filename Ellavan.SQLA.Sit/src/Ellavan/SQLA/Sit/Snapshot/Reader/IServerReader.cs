/*
 * Reads back the server-level part of a snapshot: one server object, plus sequences of principals,
 * permissions, endpoints, credentials, Windows principals and databases. The reader comes from
 * ISnapshotReader.GetServerReader.
 */
using Ellavan.SQLA.Sit.ObjectModel;
using System.Collections.Generic;

namespace Ellavan.SQLA.Sit.Snapshot.Reader
{
    public interface IServerReader
    {
        IReadOnlyServer GetServer();

        IEnumerable<AvailabilityGroup> GetAvailabilityGroups();

        /// <summary>
        /// Databases come back as IReadOnlyDatabase, while IServerWriter.GetDatabasesConsumer takes
        /// Database.
        /// </summary>
        IEnumerable<IReadOnlyDatabase> GetDatabases();

        IEnumerable<EndPoint> GetEndPoints();

        IEnumerable<TcpEndPoint> GetTcpEndPoints();

        IEnumerable<HttpEndPoint> GetHttpEndPoints();

        IEnumerable<Login> GetLogins();

        IEnumerable<ServerRole> GetServerRoles();

        IEnumerable<Permission> GetPermissions();

        IEnumerable<RoleMembership> GetMemberships();

        IEnumerable<BuiltInPermission> GetBuiltInPermissions();

        IEnumerable<ServerCredentials> GetServerCredentials();

        IEnumerable<WsPrincipal> GetWindowsPrincipals();

        IEnumerable<WsRelation> GetWindowsMemebrships();
    }
}
