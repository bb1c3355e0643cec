/*
 * Write side of the server part of a snapshot, with one IDisposableConsumer for each server-level
 * kind that IServerReader can return.
 */
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Snapshot.Common;

namespace Ellavan.SQLA.Sit.Snapshot.Writer
{
    public interface IServerWriter
    {
        /// <summary>
        /// The server itself goes through a consumer like every other kind, whereas
        /// IServerReader.GetServer returns a single IReadOnlyServer.
        /// </summary>
        IDisposableConsumer<Server> GetServerConsumer();
        IDisposableConsumer<AvailabilityGroup> GetAvailabilityGroupsConsumer();
        /// <summary>
        /// Takes Database, whereas IServerReader.GetDatabases yields IReadOnlyDatabase.
        /// </summary>
        IDisposableConsumer<Database> GetDatabasesConsumer();
        IDisposableConsumer<EndPoint> GetEndPointsConsumer();
        IDisposableConsumer<TcpEndPoint> GetTcpEndPointsConsumer();
        IDisposableConsumer<HttpEndPoint> GetHttpEndPointsConsumer();
        IDisposableConsumer<Login> GetLoginsConsumer();
        IDisposableConsumer<ServerRole> GetServerRolesConsumer();
        IDisposableConsumer<Permission> GetPermissionsConsumer();
        IDisposableConsumer<ServerCredentials> GetServerCredentialsConsumer();
        IDisposableConsumer<RoleMembership> GetMembershipsConsumer();
        IDisposableConsumer<BuiltInPermission> GetBuiltInPermissionConsumer();
        IDisposableConsumer<WsPrincipal> GetWsPrincipalsConsumer();
        IDisposableConsumer<WsRelation> GetWsMembershipConsumer();
    }
}
