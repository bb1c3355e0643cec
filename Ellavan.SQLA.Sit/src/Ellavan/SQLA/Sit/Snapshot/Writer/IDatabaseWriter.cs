/*
 * Write side of a per-database snapshot, paired with IDatabaseReader. For each object kind it
 * hands out an IDisposableConsumer of that type instead of returning a sequence. A caller filling
 * a snapshot takes a consumer for each kind and passes objects into it. The object-model types
 * that flow in here are the same ones IDatabaseReader yields.
 */
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Snapshot.Common;

namespace Ellavan.SQLA.Sit.Snapshot.Writer
{
    public interface IDatabaseWriter
    {
        /// <summary>
        /// The getters follow the same order and the same 32 element types as IDatabaseReader's
        /// methods, so a kind added on one side has an obvious slot on the other.
        /// </summary>
        IDisposableConsumer<ApplicationRole> GetApplicationRoleConsumer();
        IDisposableConsumer<Assembly> GetAssemblieConsumer();
        IDisposableConsumer<AsymmetricKey> GetAsymmetricKeyConsumer();
        IDisposableConsumer<Certificate> GetCertificateConsumer();
        IDisposableConsumer<Column> GetColumnConsumer();
        IDisposableConsumer<Contract> GetContractConsumer();
        IDisposableConsumer<DatabaseScopedCredential> GetDatabaseScopedCredentialConsumer();
        IDisposableConsumer<FullTextCatalog> GetFullTextCatalogConsumer();
        IDisposableConsumer<FullTextStopList> GetFullTextStopListConsumer();
        IDisposableConsumer<MessageType> GetMessageTypeConsumer();
        IDisposableConsumer<RemoteServiceBinding> GetRemoteServiceBindingConsumer();
        IDisposableConsumer<Role> GetRoleConsumer();
        IDisposableConsumer<Route> GetRouteConsumer();
        IDisposableConsumer<SearchPropertyList> GetSearchPropertyListConsumer();
        IDisposableConsumer<Service> GetServiceConsumer();
        IDisposableConsumer<SymmetricKey> GetSymmetricKeyConsumer();
        IDisposableConsumer<User> GetUserConsumer();
        IDisposableConsumer<Permission> GetPermissionConsumer();
        /// <summary>
        /// Takes RoleMembership, the type that IDatabaseReader.GetMemberships returns.
        /// </summary>
        IDisposableConsumer<RoleMembership> GetMembershipConsumer();
        IDisposableConsumer<Schema> GetSchemaConsumer();
        IDisposableConsumer<SqlObject> GetObjectConsumer();
        IDisposableConsumer<Table> GetTablesConsumer();
        IDisposableConsumer<SqlType> GetTypeConsumer();
        IDisposableConsumer<XmlSchemaCollection> GetXmlSchemaCollectionConsumer();
        IDisposableConsumer<DatabaseFile> GetDatabaseFileConsumer();
        IDisposableConsumer<DatabaseBackup> GetDatabaseBackupConsumer();
        IDisposableConsumer<FileGroup> GetFileGroupConsumer();
        /// <summary>
        /// Index and IndexColumn go through separate consumers, matching the two flat sequences on
        /// the read side.
        /// </summary>
        IDisposableConsumer<Index> GetIndexConsumer();
        IDisposableConsumer<IndexColumn> GetIndexColumnConsumer();
        IDisposableConsumer<PartitionScheme> GetPartitionSchemeConsumer();
        IDisposableConsumer<DestinationDataSpace> GetDestinationDataSpaceConsumer();
        IDisposableConsumer<ExternalLanguage> GetExternalLanguageConsumer();
    }
}
