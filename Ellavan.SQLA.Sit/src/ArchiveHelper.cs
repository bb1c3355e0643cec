// Written from its callers (ServerWriter, ArchiveDatabaseWriter, ZipServerReader): the helper that
// names the archive entries, holds one serializer per kind and makes the consumers and readers of
// the snapshot archive was lost from Ellavan.SQLA.Sit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Ellavan.Common.Compression;
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Snapshot.Common;
using CancellationToken = Ellavan.Common.Sit.Cancellation.CancellationToken;

internal sealed class ArchiveHelper
{
    public readonly SerializerBase<Server> Server = new ServerSerializer();
    public readonly SerializerBase<AvailabilityGroup> AvailabilityGroups = new AvailabilityGroupSerializer();
    public readonly SerializerBase<Database> Databases = new DatabaseSerializer();
    public readonly SerializerBase<EndPoint> EndPoints = new EndPointSerializer();
    public readonly SerializerBase<TcpEndPoint> TcpEndPoints = new TcpEndPointDescriptor();
    public readonly SerializerBase<HttpEndPoint> HttpEndPoints = new HttpEndPointSerializer();
    public readonly SerializerBase<Login> Logins = new LoginSerializer();
    public readonly SerializerBase<ServerRole> ServerRoles = new ServerRoleSerializer();
    public readonly SerializerBase<Permission> Permissions = new PermissionConverter();
    public readonly SerializerBase<ServerCredentials> ServerCredentials = new ServerCredentialsConverter();
    public readonly SerializerBase<RoleMembership> Memberships = new RoleMembershipConverter();
    public readonly SerializerBase<BuiltInPermission> BuiltInPermissions = new BuiltInPermissionConverter();
    public readonly SerializerBase<WsPrincipal> WsPrincipals = new PrincipalDescriptor();
    public readonly SerializerBase<WsRelation> WsRelations = new WsRelationSerializer();

    public readonly SerializerBase<ApplicationRole> ApplicationRoles = new ApplicationRoleDescriptor();
    public readonly SerializerBase<Assembly> Assemblies = new SecurableSerializer<Assembly>("Assembly");
    public readonly SerializerBase<AsymmetricKey> AsymmetricKeys = new SecurableSerializer<AsymmetricKey>("AsymmetricKey");
    public readonly SerializerBase<Certificate> Certificates = new SecurableSerializer<Certificate>("Certificate");
    public readonly SerializerBase<Column> Columns = new ColumnSerializer();
    public readonly SerializerBase<Contract> Contracts = new ContractSerializer();
    public readonly SerializerBase<DatabaseScopedCredential> DatabaseScopedCredentials = new DatabaseScopedCredentialDescriptor();
    public readonly SerializerBase<FullTextCatalog> FullTextCatalogs = new SecurableSerializer<FullTextCatalog>("FullTextCatalog");
    public readonly SerializerBase<FullTextStopList> FullTextStopLists = new SecurableSerializer<FullTextStopList>("FullTextStopList");
    public readonly SerializerBase<MessageType> MessageTypes = new SecurableSerializer<MessageType>("MessageType");
    public readonly SerializerBase<RemoteServiceBinding> RemoteServiceBindings = new SecurableSerializer<RemoteServiceBinding>("RemoteServiceBinding");
    public readonly SerializerBase<Role> Roles = new RoleDescriptor();
    public readonly SerializerBase<Route> Routes = new RouteConverter();
    public readonly SerializerBase<SearchPropertyList> SearchPropertyLists = new SearchPropertyListSerializer();
    public readonly SerializerBase<Service> Services = new ServiceDescriptor();
    public readonly SerializerBase<SymmetricKey> SymmetricKeys = new SymmetricKeySerializer();
    public readonly SerializerBase<User> Users = new UserSerializer();
    public readonly SerializerBase<Schema> Schemas = new SchemaStore();
    public readonly SerializerBase<SqlObject> Objects = new SqlObjectSerializer();
    public readonly SerializerBase<Table> Tables = new TableSerializer();
    public readonly SerializerBase<SqlType> Types = new SqlTypeSerializer();
    public readonly SerializerBase<XmlSchemaCollection> XmlSchemaCollections = new SecurableSerializer<XmlSchemaCollection>("XmlSchemaCollection");
    public readonly SerializerBase<DatabaseFile> DatabaseFiles = new DatabaseFileSerializer();
    public readonly SerializerBase<DatabaseBackup> DatabaseBackups = new DatabaseBackupSerializer();
    public readonly SerializerBase<FileGroup> FileGroups = new FileGroupSerializer();
    public readonly SerializerBase<Index> Indexes = new IndexDescriptor();
    public readonly SerializerBase<IndexColumn> IndexColumns = new IndexColumnSerializer();
    public readonly SerializerBase<PartitionScheme> PartitionSchemes = new PartitionSchemeSerializer();
    public readonly SerializerBase<DestinationDataSpace> DestinationDataSpaces = new DataSpaceSerializer();
    public readonly SerializerBase<ExternalLanguage> ExternalLanguages = new SecurableSerializer<ExternalLanguage>("ExternalLanguage");

    /// <summary>
    /// Lines go to filePath first; when the consumer is completed or disposed the file is copied
    /// into the archive as entryName (under a lock on the archive, which the writers share) and
    /// deleted. Put throws OperationCanceledException once the token is cancelled.
    /// </summary>
    public IDisposableConsumer<T> CreateConsumer<T>(SerializerBase<T> serializer, string filePath, string entryName, ZipArchiveStream archive, CancellationToken token)
    {
        var writer = new TextWriterConsumer<T>(serializer.Serialize, () => new StreamWriter(filePath, false, Encoding.UTF8));
        return new ArchiveEntryConsumer<T>(writer, filePath, entryName, archive, token);
    }

    /// <summary>Each enumeration opens the entry named by the serializer's table again.</summary>
    public IEnumerable<T> Read<T>(SerializerBase<T> serializer, Func<string, Stream> openStream)
    {
        return LineSource.ReadLines(serializer.TableName, openStream, serializer.Deserialize);
    }

    private sealed class ArchiveEntryConsumer<T> : IDisposableConsumer<T>
    {
        private readonly TextWriterConsumer<T> writer;
        private readonly string filePath;
        private readonly string entryName;
        private readonly ZipArchiveStream archive;
        private readonly CancellationToken token;
        private bool closed;

        public ArchiveEntryConsumer(TextWriterConsumer<T> writer, string filePath, string entryName, ZipArchiveStream archive, CancellationToken token)
        {
            this.writer = writer;
            this.filePath = filePath;
            this.entryName = entryName;
            this.archive = archive;
            this.token = token;
        }

        public void Put(T instance)
        {
            token?.ThrowIfCancellationRequested();
            writer.Put(instance);
        }

        public void Put(IEnumerable<T> instances)
        {
            token?.ThrowIfCancellationRequested();
            writer.Put(instances);
        }

        public void Complete()
        {
            Close();
        }

        public void Dispose()
        {
            Close();
        }

        private void Close()
        {
            if (closed)
                return;
            closed = true;
            writer.Dispose();
            lock (archive)
            {
                archive.PutNextEntry(new ZipArchiveEntry(entryName, false));
                if (File.Exists(filePath))
                {
                    using (Stream file = File.OpenRead(filePath))
                        file.CopyTo(archive);
                }
            }
            File.Delete(filePath);
        }
    }
}
