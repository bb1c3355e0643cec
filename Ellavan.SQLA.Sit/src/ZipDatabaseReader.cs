// Written from the interface it implements (IDatabaseReader) and from its writing twin
// ArchiveDatabaseWriter: the reader of one database's objects in a snapshot archive, lost from
// Ellavan.SQLA.Sit. A database's entries sit under its id ("5\Column"); a missing entry reads as
// empty, as in ZipServerReader.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Ellavan.Common.Compression;
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Snapshot.Common;
using Ellavan.SQLA.Sit.Snapshot.Reader;

internal sealed class ZipDatabaseReader : IDatabaseReader
{
    private readonly ArchiveHelper _fileNameProvider = new ArchiveHelper();
    private readonly ZipArchiveFile2 _zipFile;
    private readonly string _databaseFolder;

    public ZipDatabaseReader(ZipArchiveFile2 zipFile, int databaseId)
    {
        _zipFile = zipFile;
        _databaseFolder = databaseId.ToString(CultureInfo.InvariantCulture);
    }

    private Stream StreamFile(string fileName)
    {
        return _zipFile.GetInputStream(_databaseFolder + "\\" + fileName) ?? new StreamEmpty();
    }

    private IEnumerable<T> Read<T>(SerializerBase<T> serializer) => _fileNameProvider.Read(serializer, StreamFile);

    public IEnumerable<ApplicationRole> GetApplicationRoles() => Read(_fileNameProvider.ApplicationRoles);
    public IEnumerable<Assembly> GetAssemblies() => Read(_fileNameProvider.Assemblies);
    public IEnumerable<AsymmetricKey> GetAsymmetricKeys() => Read(_fileNameProvider.AsymmetricKeys);
    public IEnumerable<Certificate> GetCertificates() => Read(_fileNameProvider.Certificates);
    public IEnumerable<Column> GetColumns() => Read(_fileNameProvider.Columns);
    public IEnumerable<Contract> GetContracts() => Read(_fileNameProvider.Contracts);
    public IEnumerable<DatabaseScopedCredential> GetDatabaseScopedCredentials() => Read(_fileNameProvider.DatabaseScopedCredentials);
    public IEnumerable<FullTextCatalog> GetFullTextCatalogs() => Read(_fileNameProvider.FullTextCatalogs);
    public IEnumerable<FullTextStopList> GetFullTextStopLists() => Read(_fileNameProvider.FullTextStopLists);
    public IEnumerable<MessageType> GetMessageTypes() => Read(_fileNameProvider.MessageTypes);
    public IEnumerable<RemoteServiceBinding> GetRemoteServiceBindings() => Read(_fileNameProvider.RemoteServiceBindings);
    public IEnumerable<Role> GetRoles() => Read(_fileNameProvider.Roles);
    public IEnumerable<Route> GetRoutes() => Read(_fileNameProvider.Routes);
    public IEnumerable<SearchPropertyList> GetSearchPropertyLists() => Read(_fileNameProvider.SearchPropertyLists);
    public IEnumerable<Service> GetServices() => Read(_fileNameProvider.Services);
    public IEnumerable<SymmetricKey> GetSymmetricKeys() => Read(_fileNameProvider.SymmetricKeys);
    public IEnumerable<User> GetUsers() => Read(_fileNameProvider.Users);
    public IEnumerable<Permission> GetPermissions() => Read(_fileNameProvider.Permissions);
    public IEnumerable<RoleMembership> GetMemberships() => Read(_fileNameProvider.Memberships);
    public IEnumerable<Schema> GetSchemas() => Read(_fileNameProvider.Schemas);
    public IEnumerable<SqlObject> GetObjects() => Read(_fileNameProvider.Objects);
    public IEnumerable<Table> GetTables() => Read(_fileNameProvider.Tables);
    public IEnumerable<SqlType> GetTypes() => Read(_fileNameProvider.Types);
    public IEnumerable<XmlSchemaCollection> GetXmlSchemaCollections() => Read(_fileNameProvider.XmlSchemaCollections);
    public IEnumerable<DatabaseFile> GetDatabaseFiles() => Read(_fileNameProvider.DatabaseFiles);
    public IEnumerable<DatabaseBackup> GetDatabaseBackups() => Read(_fileNameProvider.DatabaseBackups);
    public IEnumerable<FileGroup> GetFileGroups() => Read(_fileNameProvider.FileGroups);
    public IEnumerable<Index> GetIndexes() => Read(_fileNameProvider.Indexes);
    public IEnumerable<IndexColumn> GetIndexColumns() => Read(_fileNameProvider.IndexColumns);
    public IEnumerable<PartitionScheme> GetPartitionSchemes() => Read(_fileNameProvider.PartitionSchemes);
    public IEnumerable<DestinationDataSpace> GetDestinationDataSpaces() => Read(_fileNameProvider.DestinationDataSpaces);
    public IEnumerable<ExternalLanguage> GetExternalLanguages() => Read(_fileNameProvider.ExternalLanguages);
}
