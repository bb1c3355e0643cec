// The consumer getters of the snapshot archive writers and the getters of the server reader, lost
// from Ellavan.SQLA.Sit; each hands one kind to ArchiveHelper with its serializer. Server entries sit
// under an empty folder name ("\Login": ZipServerReader takes the folder from its ".data" file name
// without extension, which is empty), a database's under its id ("5\User").
using System.Collections.Generic;
using System.IO;
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Snapshot.Common;

internal sealed partial class ServerWriter
{
    private IDisposableConsumer<T> Create<T>(SerializerBase<T> serializer) =>
        factory.CreateConsumer(serializer, GetFullMergeFileName(serializer.TableName), "\\" + serializer.TableName, archiveStream, token);

    public IDisposableConsumer<Server> GetServerConsumer() => Create(factory.Server);
    public IDisposableConsumer<AvailabilityGroup> GetAvailabilityGroupsConsumer() => Create(factory.AvailabilityGroups);
    public IDisposableConsumer<Database> GetDatabasesConsumer() => Create(factory.Databases);
    public IDisposableConsumer<EndPoint> GetEndPointsConsumer() => Create(factory.EndPoints);
    public IDisposableConsumer<TcpEndPoint> GetTcpEndPointsConsumer() => Create(factory.TcpEndPoints);
    public IDisposableConsumer<HttpEndPoint> GetHttpEndPointsConsumer() => Create(factory.HttpEndPoints);
    public IDisposableConsumer<Login> GetLoginsConsumer() => Create(factory.Logins);
    public IDisposableConsumer<ServerRole> GetServerRolesConsumer() => Create(factory.ServerRoles);
    public IDisposableConsumer<Permission> GetPermissionsConsumer() => Create(factory.Permissions);
    public IDisposableConsumer<ServerCredentials> GetServerCredentialsConsumer() => Create(factory.ServerCredentials);
    public IDisposableConsumer<RoleMembership> GetMembershipsConsumer() => Create(factory.Memberships);
    public IDisposableConsumer<BuiltInPermission> GetBuiltInPermissionConsumer() => Create(factory.BuiltInPermissions);
    public IDisposableConsumer<WsPrincipal> GetWsPrincipalsConsumer() => Create(factory.WsPrincipals);
    public IDisposableConsumer<WsRelation> GetWsMembershipConsumer() => Create(factory.WsRelations);
}

internal sealed partial class ArchiveDatabaseWriter
{
    private IDisposableConsumer<T> Create<T>(SerializerBase<T> serializer) =>
        _archiveHelper.CreateConsumer(serializer, GetObjFullPath(serializer.TableName),
            Path.GetFileName(_databasePath) + "\\" + serializer.TableName, _container, _cancellationToken);

    public IDisposableConsumer<ApplicationRole> GetApplicationRoleConsumer() => Create(_archiveHelper.ApplicationRoles);
    public IDisposableConsumer<Assembly> GetAssemblieConsumer() => Create(_archiveHelper.Assemblies);
    public IDisposableConsumer<AsymmetricKey> GetAsymmetricKeyConsumer() => Create(_archiveHelper.AsymmetricKeys);
    public IDisposableConsumer<Certificate> GetCertificateConsumer() => Create(_archiveHelper.Certificates);
    public IDisposableConsumer<Column> GetColumnConsumer() => Create(_archiveHelper.Columns);
    public IDisposableConsumer<Contract> GetContractConsumer() => Create(_archiveHelper.Contracts);
    public IDisposableConsumer<DatabaseScopedCredential> GetDatabaseScopedCredentialConsumer() => Create(_archiveHelper.DatabaseScopedCredentials);
    public IDisposableConsumer<FullTextCatalog> GetFullTextCatalogConsumer() => Create(_archiveHelper.FullTextCatalogs);
    public IDisposableConsumer<FullTextStopList> GetFullTextStopListConsumer() => Create(_archiveHelper.FullTextStopLists);
    public IDisposableConsumer<MessageType> GetMessageTypeConsumer() => Create(_archiveHelper.MessageTypes);
    public IDisposableConsumer<RemoteServiceBinding> GetRemoteServiceBindingConsumer() => Create(_archiveHelper.RemoteServiceBindings);
    public IDisposableConsumer<Role> GetRoleConsumer() => Create(_archiveHelper.Roles);
    public IDisposableConsumer<Route> GetRouteConsumer() => Create(_archiveHelper.Routes);
    public IDisposableConsumer<SearchPropertyList> GetSearchPropertyListConsumer() => Create(_archiveHelper.SearchPropertyLists);
    public IDisposableConsumer<Service> GetServiceConsumer() => Create(_archiveHelper.Services);
    public IDisposableConsumer<SymmetricKey> GetSymmetricKeyConsumer() => Create(_archiveHelper.SymmetricKeys);
    public IDisposableConsumer<User> GetUserConsumer() => Create(_archiveHelper.Users);
    public IDisposableConsumer<Permission> GetPermissionConsumer() => Create(_archiveHelper.Permissions);
    public IDisposableConsumer<RoleMembership> GetMembershipConsumer() => Create(_archiveHelper.Memberships);
    public IDisposableConsumer<Schema> GetSchemaConsumer() => Create(_archiveHelper.Schemas);
    public IDisposableConsumer<SqlObject> GetObjectConsumer() => Create(_archiveHelper.Objects);
    public IDisposableConsumer<Table> GetTablesConsumer() => Create(_archiveHelper.Tables);
    public IDisposableConsumer<SqlType> GetTypeConsumer() => Create(_archiveHelper.Types);
    public IDisposableConsumer<XmlSchemaCollection> GetXmlSchemaCollectionConsumer() => Create(_archiveHelper.XmlSchemaCollections);
    public IDisposableConsumer<DatabaseFile> GetDatabaseFileConsumer() => Create(_archiveHelper.DatabaseFiles);
    public IDisposableConsumer<DatabaseBackup> GetDatabaseBackupConsumer() => Create(_archiveHelper.DatabaseBackups);
    public IDisposableConsumer<FileGroup> GetFileGroupConsumer() => Create(_archiveHelper.FileGroups);
    public IDisposableConsumer<Index> GetIndexConsumer() => Create(_archiveHelper.Indexes);
    public IDisposableConsumer<IndexColumn> GetIndexColumnConsumer() => Create(_archiveHelper.IndexColumns);
    public IDisposableConsumer<PartitionScheme> GetPartitionSchemeConsumer() => Create(_archiveHelper.PartitionSchemes);
    public IDisposableConsumer<DestinationDataSpace> GetDestinationDataSpaceConsumer() => Create(_archiveHelper.DestinationDataSpaces);
    public IDisposableConsumer<ExternalLanguage> GetExternalLanguageConsumer() => Create(_archiveHelper.ExternalLanguages);
}

internal sealed partial class ZipServerReader
{
    public IReadOnlyServer GetServer()
    {
        foreach (Server server in _fileNameProvider.Read(_fileNameProvider.Server, StreamFile))
            return server;
        return null;
    }

    public IEnumerable<AvailabilityGroup> GetAvailabilityGroups() => _fileNameProvider.Read(_fileNameProvider.AvailabilityGroups, StreamFile);
    public IEnumerable<IReadOnlyDatabase> GetDatabases() => _fileNameProvider.Read(_fileNameProvider.Databases, StreamFile);
    public IEnumerable<EndPoint> GetEndPoints() => _fileNameProvider.Read(_fileNameProvider.EndPoints, StreamFile);
    public IEnumerable<TcpEndPoint> GetTcpEndPoints() => _fileNameProvider.Read(_fileNameProvider.TcpEndPoints, StreamFile);
    public IEnumerable<HttpEndPoint> GetHttpEndPoints() => _fileNameProvider.Read(_fileNameProvider.HttpEndPoints, StreamFile);
    public IEnumerable<Login> GetLogins() => _fileNameProvider.Read(_fileNameProvider.Logins, StreamFile);
    public IEnumerable<ServerRole> GetServerRoles() => _fileNameProvider.Read(_fileNameProvider.ServerRoles, StreamFile);
    public IEnumerable<Permission> GetPermissions() => _fileNameProvider.Read(_fileNameProvider.Permissions, StreamFile);
    public IEnumerable<RoleMembership> GetMemberships() => _fileNameProvider.Read(_fileNameProvider.Memberships, StreamFile);
    public IEnumerable<BuiltInPermission> GetBuiltInPermissions() => _fileNameProvider.Read(_fileNameProvider.BuiltInPermissions, StreamFile);
    public IEnumerable<ServerCredentials> GetServerCredentials() => _fileNameProvider.Read(_fileNameProvider.ServerCredentials, StreamFile);
    public IEnumerable<WsPrincipal> GetWindowsPrincipals() => _fileNameProvider.Read(_fileNameProvider.WsPrincipals, StreamFile);
    public IEnumerable<WsRelation> GetWindowsMemebrships() => _fileNameProvider.Read(_fileNameProvider.WsRelations, StreamFile);
}
