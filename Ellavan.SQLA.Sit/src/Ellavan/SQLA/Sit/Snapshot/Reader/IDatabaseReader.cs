/*
 * Reads back the database-level part of a snapshot. There is one method for each kind of database
 * object, and each returns that kind as a sequence of object-model instances. A reader of this
 * type comes from ISnapshotReader.GetDatabaseReader for one database id. Its methods pair one for
 * one with the consumer getters of IDatabaseWriter.
 */
using Ellavan.SQLA.Sit.ObjectModel;
using System.Collections.Generic;

namespace Ellavan.SQLA.Sit.Snapshot.Reader
{
    public interface IDatabaseReader
    {
        IEnumerable<ApplicationRole> GetApplicationRoles();
        IEnumerable<Assembly> GetAssemblies();
        IEnumerable<AsymmetricKey> GetAsymmetricKeys();
        IEnumerable<Certificate> GetCertificates();
        IEnumerable<Column> GetColumns();
        IEnumerable<Contract> GetContracts();
        IEnumerable<DatabaseScopedCredential> GetDatabaseScopedCredentials();
        IEnumerable<FullTextCatalog> GetFullTextCatalogs();
        IEnumerable<FullTextStopList> GetFullTextStopLists();
        IEnumerable<MessageType> GetMessageTypes();
        IEnumerable<RemoteServiceBinding> GetRemoteServiceBindings();
        IEnumerable<Role> GetRoles();
        IEnumerable<Route> GetRoutes();
        IEnumerable<SearchPropertyList> GetSearchPropertyLists();
        IEnumerable<Service> GetServices();
        IEnumerable<SymmetricKey> GetSymmetricKeys();
        IEnumerable<User> GetUsers();
        /// <summary>
        /// These are the same Permission and RoleMembership types that IServerReader returns at
        /// server level, so callers tell the two apart only by which reader they came from.
        /// </summary>
        IEnumerable<Permission> GetPermissions();
        IEnumerable<RoleMembership> GetMemberships();
        IEnumerable<Schema> GetSchemas();
        IEnumerable<SqlObject> GetObjects();
        IEnumerable<Table> GetTables();
        IEnumerable<SqlType> GetTypes();
        IEnumerable<XmlSchemaCollection> GetXmlSchemaCollections();
        IEnumerable<DatabaseFile> GetDatabaseFiles();
        IEnumerable<DatabaseBackup> GetDatabaseBackups();
        IEnumerable<FileGroup> GetFileGroups();
        /// <summary>
        /// Indexes and their columns come back as two separate flat sequences, and nothing here
        /// nests IndexColumn under Index.
        /// </summary>
        IEnumerable<Index> GetIndexes();
        IEnumerable<IndexColumn> GetIndexColumns();
        IEnumerable<PartitionScheme> GetPartitionSchemes();
        IEnumerable<DestinationDataSpace> GetDestinationDataSpaces();
        IEnumerable<ExternalLanguage> GetExternalLanguages();
    }
}
