namespace Ellavan.SQLA.Sit.ObjectModel
{
    /// <summary>
    /// The kind of a state-in-time object, as stored in an ObjectId and reported by each SitObject.
    /// </summary>
    public enum ObjectType
    {
        Unknown = 0,
        Server, Database, AvailabilityGroup, EndPoint, ServerRole, ApplicationRole, Assembly, AsymmetricKey,
        Certificate, Contract, DatabaseScopedCredential, DbBackup, DbFile, ExternalLanguage, FileGroup,
        FullTextCatalog, FullTextStopList, MessageType, Object, RemoteServiceBinding, Route, Schema,
        SearchPropertyList, Service, SymmetricKey, Type, XmlSchemaCollection
    }

    /// <summary>The fixed principals every database import registers.</summary>
    public enum NamedObject
    {
        DatabaseOwner = 0,
        DefaultAccess = 1,
        RestrictedAccess = 2,
        Cluster = 3
    }

    public enum DbPrincipalAuthType { NONE = 0, INSTANCE = 1, DATABASE = 2, WINDOWS = 3 }

    public enum DbPrincipalType { SQL_USER, WINDOWS_USER, WINDOWS_GROUP, DATABASE_ROLE, CERTIFICATE_MAPPED_USER, ASYMMETRIC_KEY_MAPPED_USER, EXTERNAL_USER }

    public enum EndPointType { TSQL = 2, SERVICE_BROKER = 3, DATABASE_MIRRORING = 4, SOAP = 1 }

    public enum EndPointState { STARTED = 0, STOPPED = 1, DISABLED = 2 }

    public enum EndPointProtocol { HTTP = 1, TCP = 2, NAMED_PIPES = 3, SHARED_MEMORY = 4, VIA = 5 }

    public enum DbUserAccess { MULTI_USER = 0, SINGLE_USER = 1, RESTRICTED_USER = 2 }

    public enum DbState { ONLINE = 0, RESTORING = 1, RECOVERING = 2, RECOVERY_PENDING = 3, SUSPECT = 4, EMERGENCY = 5, OFFLINE = 6, COPYING = 7, OFFLINE_SECONDARY = 10 }

    public enum DatabaseFileUsage { DATA_ONLY = 0, LOG_ONLY = 1 }

    public enum Containment { NONE = 0, PARTIAL = 1 }

    public enum IndexType { HEAP = 0, CLUSTERED = 1, NONCLUSTERED = 2, XML = 3, SPATIAL = 4, CLUSTERED_COLUMNSTORE = 5, NONCLUSTERED_COLUMNSTORE = 6, NONCLUSTERED_HASH = 7 }

    public enum PermissionState { GRANT, GRANT_WITH_GRANT_OPTION, DENY, REVOKE }

    /// <summary>
    /// The securable classes of sys.fn_builtin_permissions (SecurityLoader.ToPermissionClass). The
    /// default value (0) stands for "no class", as a built-in permission without a parent class has.
    /// </summary>
    public enum PermissionClass
    {
        APPLICATION_ROLE = 1, ASSEMBLY = 2, ASYMMETRIC_KEY = 3, AVAILABILITY_GROUP = 4, CERTIFICATE = 5, CONTRACT = 6, CREDENTIAL = 7, DATABASE = 8, DATABASE_SCOPED_CREDENTIAL = 9, ENDPOINT = 10, EXTERNAL_LANGUAGE = 11, FULLTEXT_CATALOG = 12, FULLTEXT_STOPLIST = 13, LOGIN = 14, MESSAGE_TYPE = 15, OBJECT = 16, REMOTE_SERVICE_BINDING = 17, ROLE = 18, ROOT = 19, ROUTE = 20, SCHEMA = 21, SEARCH_PROPERTY_LIST = 22, SERVER = 23, SERVER_ROLE = 24, SERVICE = 25, SYMMETRIC_KEY = 26, TYPE = 27, USER = 28, XML_SCHEMA_COLLECTION = 29
    }
}
