using System;
using Ellavan.SQLA.Sit.Upload.Importer.Permissions;

namespace Ellavan.SQLA.Sit.ObjectModel
{
    public class Server : SitSecurableObject, IReadOnlyServer
    {
        public override ObjectType ObjectType { get { return ObjectType.Server; } }
        public override SecurableObjectType SecurableType { get { return SecurableObjectType.Server; } }
        public Version Version { get; set; }
        public string MachineName { get; set; }
        public bool ContainedDatabaseAuthentication { get; set; }
        public bool CommonCriteriaComplianceEnabled { get; set; }
    }

    public class Database : SitSecurableObject, IReadOnlyDatabase
    {
        public override ObjectType ObjectType { get { return ObjectType.Database; } }
        public override SecurableObjectType SecurableType { get { return SecurableObjectType.Database; } }
        public DbState State { get; set; }
        public DbUserAccess UserAccess { get; set; }
        public bool IsAutoShrink { get; set; }
        public bool IsReadOnly { get; set; }
        public bool IsEncrypted { get; set; }
        public int? SourceDatabaseId { get; set; }
        public Containment? Containment { get; set; }
        public bool IsAg { get; set; }
        public bool IsInvalid { get; set; }
        public int DboId { get; set; }
        public long Size { get; set; }
    }

    public class AvailabilityGroup : SitSecurableObject
    {
        public override ObjectType ObjectType { get { return ObjectType.AvailabilityGroup; } }
        public override SecurableObjectType SecurableType { get { return SecurableObjectType.AvailabilityGroup; } }
    }

    public class EndPoint : SitSecurableObject
    {
        public override ObjectType ObjectType { get { return ObjectType.EndPoint; } }
        public override SecurableObjectType SecurableType { get { return SecurableObjectType.EndPoint; } }
        public EndPointProtocol Protocol { get; set; }
        public EndPointType EndPointType { get; set; }
        public EndPointState State { get; set; }
        public bool IsAdmin { get; set; }
    }

    public class HttpEndPoint : EndPoint
    {
        public string Site { get; set; }
        public string Url { get; set; }
        public bool IsClearPortEnabled { get; set; }
        public int? ClearPort { get; set; }
        public bool IsSslPortEnabled { get; set; }
        public int? SslPort { get; set; }
        public bool IsAnonymousEnabled { get; set; }
        public bool IsBasicAuthEnabled { get; set; }
        public bool IsDigestAuthEnabled { get; set; }
        public bool IsKerberosAuthEnabled { get; set; }
        public bool IsNtlmAuthEnabled { get; set; }
        public bool IsIntegratedAuthEnabled { get; set; }
        public string AuthorizationRealm { get; set; }
        public string DefaultLogonName { get; set; }
        public bool IsCompressionEnabled { get; set; }
    }

    public class Login : SitSecurableObject
    {
        public override ObjectType ObjectType { get { return ObjectType.ServerRole; } }
        public override SecurableObjectType SecurableType { get { return SecurableObjectType.ServerPrincipal; } }
        public ServerPrincipalType LoginType { get; set; }
        public string Sid { get; set; }
        public byte[] SidBin { get; set; }
        public bool IsDisabled { get; set; }
    }

    public class ServerRole : SitSecurableObject
    {
        public override ObjectType ObjectType { get { return ObjectType.ServerRole; } }
        public override SecurableObjectType SecurableType { get { return SecurableObjectType.ServerPrincipal; } }
        public string Sid { get; set; }
        public bool IsFixedRole { get; set; }
        public bool IsDisabled { get; set; }
    }

    public class User : SitSecurableObject
    {
        public override ObjectType ObjectType { get { return ObjectType.Object; } }
        public override SecurableObjectType SecurableType { get { return SecurableObjectType.DatabasePrincipal; } }
        public DbPrincipalType UserType { get; set; }
        public DbPrincipalAuthType? AuthenticationType { get; set; }
        public string Sid { get; set; }
        public byte[] SidBin { get; set; }
    }

    public class Role : SitSecurableObject
    {
        public override ObjectType ObjectType { get { return ObjectType.Object; } }
        public override SecurableObjectType SecurableType { get { return SecurableObjectType.DatabasePrincipal; } }
        public string Sid { get; set; }
        public bool IsFixedRole { get; set; }
        public DbPrincipalAuthType? AuthenticationType { get; set; }
    }

    public class ApplicationRole : SitSecurableObject
    {
        public override ObjectType ObjectType { get { return ObjectType.ApplicationRole; } }
        public override SecurableObjectType SecurableType { get { return SecurableObjectType.DatabasePrincipal; } }
        public string Sid { get; set; }
        public bool IsFixedRole { get; set; }
        public DbPrincipalAuthType? AuthenticationType { get; set; }
    }

    public class Assembly : SitSecurableObject
    {
        public override ObjectType ObjectType { get { return ObjectType.Assembly; } }
        public override SecurableObjectType SecurableType { get { return SecurableObjectType.Assembly; } }
    }

    public class AsymmetricKey : SitSecurableObject
    {
        public override ObjectType ObjectType { get { return ObjectType.AsymmetricKey; } }
        public override SecurableObjectType SecurableType { get { return SecurableObjectType.AsymmetricKey; } }
    }

    public class Certificate : SitSecurableObject
    {
        public override ObjectType ObjectType { get { return ObjectType.Certificate; } }
        public override SecurableObjectType SecurableType { get { return SecurableObjectType.Certificate; } }
    }

    public class Contract : SitSecurableObject
    {
        public override ObjectType ObjectType { get { return ObjectType.Contract; } }
        public override SecurableObjectType SecurableType { get { return SecurableObjectType.Contract; } }
    }

    public class DatabaseScopedCredential : SitSecurableObject
    {
        public override ObjectType ObjectType { get { return ObjectType.DatabaseScopedCredential; } }
        public override SecurableObjectType SecurableType { get { return SecurableObjectType.DatabaseScopedCredential; } }
        public string CredentialIdentity { get; set; }
    }

    public class ServerCredentials : SitSecurableObject
    {
        public override ObjectType ObjectType { get { return ObjectType.Server; } }
        public override SecurableObjectType SecurableType { get { return SecurableObjectType.ServerCredential; } }
        public string CredentialIdentity { get; set; }
    }

    public class FullTextCatalog : SitSecurableObject
    {
        public override ObjectType ObjectType { get { return ObjectType.FullTextCatalog; } }
        public override SecurableObjectType SecurableType { get { return SecurableObjectType.FullTextCatalog; } }
    }

    public class FullTextStopList : SitSecurableObject
    {
        public override ObjectType ObjectType { get { return ObjectType.FullTextStopList; } }
        public override SecurableObjectType SecurableType { get { return SecurableObjectType.FullTextStopList; } }
    }

    public class MessageType : SitSecurableObject
    {
        public override ObjectType ObjectType { get { return ObjectType.MessageType; } }
        public override SecurableObjectType SecurableType { get { return SecurableObjectType.MessageType; } }
    }

    public class RemoteServiceBinding : SitSecurableObject
    {
        public override ObjectType ObjectType { get { return ObjectType.RemoteServiceBinding; } }
        public override SecurableObjectType SecurableType { get { return SecurableObjectType.RemoteServiceBinding; } }
    }

    public class Route : SitSecurableObject
    {
        public override ObjectType ObjectType { get { return ObjectType.Route; } }
        public override SecurableObjectType SecurableType { get { return SecurableObjectType.Route; } }
    }

    public class Schema : SitSecurableObject
    {
        public override ObjectType ObjectType { get { return ObjectType.Schema; } }
        public override SecurableObjectType SecurableType { get { return SecurableObjectType.Schema; } }
    }

    public class SearchPropertyList : SitSecurableObject
    {
        public override ObjectType ObjectType { get { return ObjectType.SearchPropertyList; } }
        public override SecurableObjectType SecurableType { get { return SecurableObjectType.SearchPropertyList; } }
    }

    public class Service : SitSecurableObject
    {
        public override ObjectType ObjectType { get { return ObjectType.Service; } }
        public override SecurableObjectType SecurableType { get { return SecurableObjectType.Service; } }
    }

    public class SymmetricKey : SitSecurableObject
    {
        public override ObjectType ObjectType { get { return ObjectType.SymmetricKey; } }
        public override SecurableObjectType SecurableType { get { return SecurableObjectType.SymmetricKey; } }
    }

    public class XmlSchemaCollection : SitSecurableObject
    {
        public override ObjectType ObjectType { get { return ObjectType.XmlSchemaCollection; } }
        public override SecurableObjectType SecurableType { get { return SecurableObjectType.XmlSchemaCollection; } }
    }

    public class ExternalLanguage : SitSecurableObject
    {
        public override ObjectType ObjectType { get { return ObjectType.ExternalLanguage; } }
        public override SecurableObjectType SecurableType { get { return SecurableObjectType.ExternalLanguage; } }
    }

    public class SqlType : SitSecurableObject
    {
        public override ObjectType ObjectType { get { return ObjectType.Type; } }
        public override SecurableObjectType SecurableType { get { return SecurableObjectType.Type; } }
        public SqlTypeType SqlTypeType { get; set; }
        public bool IsUserDefined { get; set; }
        public bool IsAssemblyType { get; set; }
        public short MaxLength { get; set; }
    }

    public class SqlObject : SitSecurableObject
    {
        public override ObjectType ObjectType { get { return ObjectType.Object; } }
        public override SecurableObjectType SecurableType { get { return SecurableObjectType.ObjectOrColumn; } }
        public SqlObjectType SqlObjectType { get; set; }
        public string SOTypeCode { get; set; }
        public string SOTypeDesc { get; set; }
    }

    public class Table : SqlObject
    {
        public int TextInRowLimit { get; set; }
        public bool LargeValueTypesOutOfRow { get; set; }
        public bool IsMemoryOptimized { get; set; }
        public int LobDataSpaceId { get; set; }
    }

    public class Column : SitSecurableObject
    {
        public override ObjectType ObjectType { get { return ObjectType.Object; } }
        public override SecurableObjectType SecurableType { get { return SecurableObjectType.ObjectOrColumn; } }
        public int TypeId { get; set; }
        public bool IsNullable { get; set; }
        /// <summary>The id of the object (table, view, function) the column belongs to.</summary>
        public int ObjectScope { get; set; }
    }

    /// <summary>Rows that are snapshot objects without permissions of their own.</summary>
    public class DatabaseFile : SitObject
    {
        public override ObjectType ObjectType { get { return ObjectType.DbFile; } }
        public string FileName { get; set; }
        public string FileGroup { get; set; }
        public DatabaseFileUsage Usage { get; set; }
    }

    public class DatabaseBackup : SitObject
    {
        public override ObjectType ObjectType { get { return ObjectType.DbBackup; } }
        public DateTime LastBackup { get; set; }
        public DateTime? LastBackupUtc { get; set; }
        public string BackupType { get; set; }
    }

    public class FileGroup : SitObject
    {
        public override ObjectType ObjectType { get { return ObjectType.FileGroup; } }
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsDefault { get; set; }
        public bool IsSystem { get; set; }
        public bool IsReadOnly { get; set; }
    }

    public class PartitionScheme : SitObject
    {
        public override ObjectType ObjectType { get { return ObjectType.FileGroup; } }
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsDefault { get; set; }
        public bool IsSystem { get; set; }
    }

    public class DestinationDataSpace : SitObject
    {
        public override ObjectType ObjectType { get { return ObjectType.FileGroup; } }
        public int PartitionSchemeId { get; set; }
        public int FileGroupId { get; set; }
    }

    public class Index : SitObject
    {
        public override ObjectType ObjectType { get { return ObjectType.Object; } }
        public ObjectId Parent { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public IndexType IndexType { get; set; }
        public int FileGroupId { get; set; }
    }

    public class IndexColumn : SitObject
    {
        public override ObjectType ObjectType { get { return ObjectType.Object; } }
        public ObjectId Parent { get; set; }
        public int IndexId { get; set; }
        public int ColumnId { get; set; }
    }

    public class Permission : SitObject
    {
        public override ObjectType ObjectType { get { return ObjectType.Unknown; } }
        public SecurableObjectId Object { get; set; }
        public int Grantee { get; set; }
        public int Grantor { get; set; }
        public string PermType { get; set; }
        public string Name { get; set; }
        public PermissionState State { get; set; }
        // The securables the permission lies on, its own object first (ImportTypes.EnumeratePermissions).
        public PermissionPath PermissionPath { get { return new PermissionPath(Object); } }
    }

    public sealed class PermissionPath
    {
        public PermissionPath(SecurableObjectId securable)
        {
            SecurableObjectPath = new System.Collections.Generic.List<SecurableObjectId> { securable };
        }

        public System.Collections.Generic.IList<SecurableObjectId> SecurableObjectPath { get; private set; }
    }

    public class RoleMembership : SitObject
    {
        public override ObjectType ObjectType { get { return ObjectType.Unknown; } }
        public int Role { get; set; }
        public int Member { get; set; }
    }

    public class BuiltInPermission : SitObject
    {
        public override ObjectType ObjectType { get { return ObjectType.Unknown; } }
        public PermissionClass Class { get; set; }
        public string Name { get; set; }
        public string PermType { get; set; }
        public string CoveringName { get; set; }
        public PermissionClass ParentClass { get; set; }
        public string ParentCoveringName { get; set; }
    }

    public interface IReadOnlyServer : IReadOnlySitSecurableObject
    {
        Version Version { get; }
        string MachineName { get; }
        bool ContainedDatabaseAuthentication { get; }
        bool CommonCriteriaComplianceEnabled { get; }
    }

    public interface IReadOnlyDatabase : IReadOnlySitSecurableObject
    {
        bool IsAg { get; }
        Containment? Containment { get; }
        int? SourceDatabaseId { get; }
        DbState State { get; }
        DbUserAccess UserAccess { get; }
        bool IsAutoShrink { get; }
        bool IsReadOnly { get; }
        bool IsEncrypted { get; }
        long Size { get; }
    }
}
