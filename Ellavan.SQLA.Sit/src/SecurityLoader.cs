/*
 * Fills security-model objects from the current row of an IDataReader, and turns the text and byte
 * codes found in rows into enum values. The loaders build on one another. LoadSecurableObject
 * reads id, name and an optional owner. LoadDatabaseObject and LoadServerObject call it and add a
 * parent link. LoadSqlObject and LoadEndPoint add a parent and a path string on top of that. Paths
 * come from JoinParts and JoinPrefixedParts, and BuildObjectPath picks the segment layout for each
 * SqlObjectType. Apart from the empty string in ToPermissionClass, the fixed column names, codes,
 * segments, separators and message texts all come from FormatStrings.alm calls.
 */
using Ellavan.SQLA.Common.Helpers;
using Ellavan.SQLA.Common.LogUtils;
using Ellavan.SQLA.Sit.ObjectModel;
using System;
using System.Data;

/// <summary>
/// Static helper with no fields; each method writes only to the object it is given or returns a new
/// value. No method here calls Read on the reader, so the caller must put the reader on a row
/// before each load and move it on afterwards.
/// </summary>
internal static class SecurityLoader
{
    /// <summary>
    /// Short form of the base loader. It passes the default name column code and loadOwner true, so
    /// a securable loaded this way always has its Owner overwritten from the row.
    /// </summary>
    public static void LoadSecurableObject(SitSecurableObject securable, string idColumn, IDataReader reader)
    {
        SecurityLoader.LoadSecurableObject(securable, idColumn, FormatStrings.alm(1048352479), reader, true);
    }
    /// <summary>
    /// Base loader that every other loader in this class reaches, directly or through another
    /// loader. It sets MajorId from the caller's id column and Name from the caller's name column.
    /// It sets Owner from a fixed column only when loadOwner is true. With false, Owner keeps
    /// whatever value the object already held, so callers pass false when the owner should not be
    /// read from this row.
    /// </summary>
    public static void LoadSecurableObject(SitSecurableObject securable, string idColumn, string nameColumn, IDataReader reader, bool loadOwner)
    {
        securable.MajorId = SqlHelper.GetValue<int>(reader, idColumn);
        securable.Name = SqlHelper.GetValue<string>(reader, nameColumn);
        if (loadOwner)
        {
            // The owner is requested as int? rather than int, unlike the id above, so the helper
            // is asked for a nullable value here.
            securable.Owner = SqlHelper.GetValue<int?>(reader, FormatStrings.alm(1048352482));
        }
    }
    /// <summary>
    /// Database-level short form: the default name column code and an owner that is always loaded.
    /// It forwards to the private six-argument overload, which all public LoadDatabaseObject forms
    /// use.
    /// </summary>
    public static void LoadDatabaseObject(SitSecurableObject securable, string idColumn, IDataReader reader, int dbId)
    {
        SecurityLoader.LoadDatabaseObject(securable, idColumn, FormatStrings.alm(1048352479), reader, dbId, true);
    }
    /// <summary>
    /// Same as the short form, but the caller chooses the name column; the owner is still always
    /// loaded.
    /// </summary>
    public static void LoadDatabaseObject(SitSecurableObject securable, string idColumn, string nameColumn, IDataReader reader, int dbId)
    {
        SecurityLoader.LoadDatabaseObject(securable, idColumn, nameColumn, reader, dbId, true);
    }
    /// <summary>
    /// Default name column code, but the caller decides whether Owner is read, for example false
    /// for rows whose owner should stay untouched.
    /// </summary>
    public static void LoadDatabaseObject(SitSecurableObject securable, string idColumn, IDataReader reader, int dbId, bool loadOwner)
    {
        SecurityLoader.LoadDatabaseObject(securable, idColumn, FormatStrings.alm(1048352479), reader, dbId, loadOwner);
    }
    /// <summary>
    /// All three public LoadDatabaseObject overloads end here. After the base fields are read, both
    /// DbScope and the parent id take dbId, so a database-level securable points at its own
    /// database as parent. For example, dbId 5 gives DbScope 5 and ParentId {Id 5, Type Database}.
    /// The ObjectId built here does not set its own DbScope, unlike the parent ids that
    /// LoadSqlObject builds.
    /// </summary>
    private static void LoadDatabaseObject(SitSecurableObject securable, string idColumn, string nameColumn, IDataReader reader, int dbId, bool loadOwner)
    {
        SecurityLoader.LoadSecurableObject(securable, idColumn, nameColumn, reader, loadOwner);
        // DbScope is set only after the base load, and the base load does not write DbScope or
        // ParentId, so the order of these steps does not change the result.
        securable.DbScope = dbId;
        securable.ParentId = new ObjectId
        {
            Id = dbId,
            Type = ObjectType.Database
        };
    }
    /// <summary>
    /// Server-level securables use the three-argument base load: the default name column code and
    /// an owner that is always loaded. The parent is then a Server ObjectId with Id 0. That parent
    /// is the same for every object loaded through this method, whatever the row contains. DbScope
    /// is not assigned here, so it keeps the value the object already had.
    /// </summary>
    public static void LoadServerObject(SitSecurableObject securable, string idColumn, IDataReader reader)
    {
        SecurityLoader.LoadSecurableObject(securable, idColumn, reader);
        securable.ParentId = new ObjectId
        {
            Id = 0,
            Type = ObjectType.Server
        };
    }
    /// <summary>
    /// Concatenates the segments with the fixed separator and adds no prefix; LoadEndPoint builds
    /// its path this way. string.Join puts empty text in place of null elements. With separator d,
    /// ["a", "b", "c"] gives a d b d c, and ["a", null] gives a d followed by nothing.
    /// </summary>
    public static string JoinParts(string[] parts)
    {
        return string.Join(FormatStrings.alm(1048352518), parts);
    }
    /// <summary>
    /// Builds a path that always starts with a fixed first segment followed by serverPath, then the
    /// caller's parts, all joined with the same separator as JoinParts. BuildObjectPath uses it for
    /// every typed SQL object path.
    /// </summary>
    public static string JoinPrefixedParts(string serverPath, string[] parts)
    {
        // The array has two extra slots: index 0 holds the fixed prefix, index 1 holds serverPath,
        // and the parts are copied from index 2 onward. For three parts a, b, c with prefix p and
        // separator d, the array has 5 elements and the result is p d serverPath d a d b d c. A
        // null parts array throws when parts.Length is read.
        string[] allParts = new string[parts.Length + 2];
        allParts[0] = FormatStrings.alm(1048352526);
        allParts[1] = serverPath;
        parts.CopyTo(allParts, 2);
        return string.Join(FormatStrings.alm(1048352518), allParts);
    }
    /// <summary>
    /// Maps a permission state text to PermissionState by exact, case-sensitive ordinal string
    /// comparison against four codes, tested in order; the first match wins. Any other text throws
    /// InvalidCastException, including the same word in a different letter case or with spaces
    /// around it. The message wraps the input between a leading text and a trailing text.
    /// </summary>
    public static PermissionState ToPermissionState(string state)
    {
        if (state == FormatStrings.alm(1048351998))
        {
            return PermissionState.DENY;
        }
        if (state == FormatStrings.alm(1048351974))
        {
            return PermissionState.REVOKE;
        }
        if (state == FormatStrings.alm(1048351982))
        {
            return PermissionState.GRANT;
        }
        if (state == FormatStrings.alm(1048351958))
        {
            return PermissionState.GRANT_WITH_GRANT_OPTION;
        }
        // The leading message text comes from the same code used by ToPermissionType,
        // ToPermissionClass and the ToSqlObjectType warning. Only the trailing text differs
        // between them, so the messages share a common start.
        throw new InvalidCastException(FormatStrings.alm(1048351966) + state + FormatStrings.alm(1048351924));
    }
    /// <summary>
    /// Linear chain of 95 ordinal comparisons, one for each PermissionType value returned below. A
    /// name is tested against each code in turn until one matches, so a match near the end costs up
    /// to 95 comparisons. The order changes the result only if two codes ever give the same text,
    /// in which case the earlier block wins and the later one can never be reached.
    /// </summary>
    public static PermissionType ToPermissionType(string permissionName)
    {
        // To add a permission, insert another if block with its code and enum value anywhere
        // before the final throw; a block placed after the throw would never run.
        if (permissionName == FormatStrings.alm(1048351918))
        {
            return PermissionType.ALTER_ANY_EVENT_SESSION;
        }
        if (permissionName == FormatStrings.alm(1048351891))
        {
            return PermissionType.ADMINISTER_BULK_OPERATIONS;
        }
        if (permissionName == FormatStrings.alm(1048351876))
        {
            return PermissionType.ALTER;
        }
        if (permissionName == FormatStrings.alm(1048351881))
        {
            return PermissionType.ALTER_ANY_SERVER_AUDIT;
        }
        if (permissionName == FormatStrings.alm(1048351858))
        {
            return PermissionType.ALTER_ANY_AVAILABILITY_GROUP;
        }
        if (permissionName == FormatStrings.alm(1048351847))
        {
            return PermissionType.ALTER_ANY_ASYMMETRIC_KEY;
        }
        if (permissionName == FormatStrings.alm(1048351848))
        {
            return PermissionType.ALTER_ANY_APPLICATION_ROLE;
        }
        if (permissionName == FormatStrings.alm(1048351837))
        {
            return PermissionType.ALTER_ANY_ASSEMBLY;
        }
        if (permissionName == FormatStrings.alm(1048351814))
        {
            return PermissionType.ALTER_ANY_CREDENTIAL;
        }
        if (permissionName == FormatStrings.alm(1048351819))
        {
            return PermissionType.ALTER_ANY_CERTIFICATE;
        }
        if (permissionName == FormatStrings.alm(1048351804))
        {
            return PermissionType.ALTER_ANY_CONNECTION;
        }
        if (permissionName == FormatStrings.alm(1048351777))
        {
            return PermissionType.ALTER_ANY_DATABASE_AUDIT;
        }
        if (permissionName == FormatStrings.alm(1048351786))
        {
            return PermissionType.ALTER_ANY_DATABASE;
        }
        if (permissionName == FormatStrings.alm(1048351775))
        {
            return PermissionType.ALTER_ANY_DATASPACE;
        }
        if (permissionName == FormatStrings.alm(1048351744))
        {
            return PermissionType.ALTER_ANY_DATABASE_EVENT_NOTIFICATION;
        }
        if (permissionName == FormatStrings.alm(1048352245))
        {
            return PermissionType.ALTER_ANY_EVENT_NOTIFICATION;
        }
        if (permissionName == FormatStrings.alm(1048352254))
        {
            return PermissionType.ALTER_ANY_FULLTEXT_CATALOG;
        }
        if (permissionName == FormatStrings.alm(1048352227))
        {
            return PermissionType.ALTER_ANY_ENDPOINT;
        }
        if (permissionName == FormatStrings.alm(1048352212))
        {
            return PermissionType.ALTER_ANY_LOGIN;
        }
        if (permissionName == FormatStrings.alm(1048352217))
        {
            return PermissionType.ALTER_ANY_LINKED_SERVER;
        }
        if (permissionName == FormatStrings.alm(1048352194))
        {
            return PermissionType.ALTER_ANY_MESSAGE_TYPE;
        }
        if (permissionName == FormatStrings.alm(1048352183))
        {
            return PermissionType.ALTER_ANY_ROLE;
        }
        if (permissionName == FormatStrings.alm(1048352184))
        {
            return PermissionType.ALTER_RESOURCES;
        }
        if (permissionName == FormatStrings.alm(1048352173))
        {
            return PermissionType.ALTER_ANY_ROUTE;
        }
        if (permissionName == FormatStrings.alm(1048352150))
        {
            return PermissionType.ALTER_ANY_REMOTE_SERVICE_BINDING;
        }
        if (permissionName == FormatStrings.alm(1048352155))
        {
            return PermissionType.ALTER_ANY_CONTRACT;
        }
        if (permissionName == FormatStrings.alm(1048352140))
        {
            return PermissionType.ALTER_ANY_SYMMETRIC_KEY;
        }
        if (permissionName == FormatStrings.alm(1048352113))
        {
            return PermissionType.ALTER_ANY_SCHEMA;
        }
        if (permissionName == FormatStrings.alm(1048352122))
        {
            return PermissionType.ALTER_ANY_SERVER_ROLE;
        }
        if (permissionName == FormatStrings.alm(1048352111))
        {
            return PermissionType.ALTER_SERVER_STATE;
        }
        if (permissionName == FormatStrings.alm(1048352080))
        {
            return PermissionType.ALTER_SETTINGS;
        }
        if (permissionName == FormatStrings.alm(1048352069))
        {
            return PermissionType.ALTER_ANY_SERVICE;
        }
        if (permissionName == FormatStrings.alm(1048352078))
        {
            return PermissionType.ALTER_ANY_DATABASE_DDL_TRIGGER;
        }
        if (permissionName == FormatStrings.alm(1048352051))
        {
            return PermissionType.ALTER_TRACE;
        }
        if (permissionName == FormatStrings.alm(1048352036))
        {
            return PermissionType.ALTER_ANY_USER;
        }
        // Matching is whole-string and case-sensitive, so input with trailing spaces or padding
        // from a fixed-width column falls through every test and reaches the throw.
        if (permissionName == FormatStrings.alm(1048352041))
        {
            return PermissionType.AUTHENTICATE;
        }
        if (permissionName == FormatStrings.alm(1048352018))
        {
            return PermissionType.BACKUP_DATABASE;
        }
        if (permissionName == FormatStrings.alm(1048352007))
        {
            return PermissionType.BACKUP_LOG;
        }
        if (permissionName == FormatStrings.alm(1048352008))
        {
            return PermissionType.CONTROL;
        }
        if (permissionName == FormatStrings.alm(1048351485))
        {
            return PermissionType.CONNECT;
        }
        if (permissionName == FormatStrings.alm(1048351462))
        {
            return PermissionType.CONNECT_REPLICATION;
        }
        if (permissionName == FormatStrings.alm(1048351467))
        {
            return PermissionType.CONNECT_SQL;
        }
        if (permissionName == FormatStrings.alm(1048351452))
        {
            return PermissionType.CHECKPOINT;
        }
        if (permissionName == FormatStrings.alm(1048351425))
        {
            return PermissionType.CREATE_AVAILABILITY_GROUP;
        }
        if (permissionName == FormatStrings.alm(1048351434))
        {
            return PermissionType.CREATE_AGGREGATE;
        }
        if (permissionName == FormatStrings.alm(1048351423))
        {
            return PermissionType.CREATE_ASYMMETRIC_KEY;
        }
        if (permissionName == FormatStrings.alm(1048351392))
        {
            return PermissionType.CREATE_ASSEMBLY;
        }
        if (permissionName == FormatStrings.alm(1048351381))
        {
            return PermissionType.CREATE_CERTIFICATE;
        }
        if (permissionName == FormatStrings.alm(1048351390))
        {
            return PermissionType.CREATE_DATABASE;
        }
        if (permissionName == FormatStrings.alm(1048351363))
        {
            return PermissionType.CREATE_DDL_EVENT_NOTIFICATION;
        }
        if (permissionName == FormatStrings.alm(1048351348))
        {
            return PermissionType.CREATE_DEFAULT;
        }
        if (permissionName == FormatStrings.alm(1048351353))
        {
            return PermissionType.CREATE_DATABASE_DDL_EVENT_NOTIFICATION;
        }
        if (permissionName == FormatStrings.alm(1048351330))
        {
            return PermissionType.CREATE_FUNCTION;
        }
        if (permissionName == FormatStrings.alm(1048351319))
        {
            return PermissionType.CREATE_FULLTEXT_CATALOG;
        }
        if (permissionName == FormatStrings.alm(1048351320))
        {
            return PermissionType.CREATE_ENDPOINT;
        }
        if (permissionName == FormatStrings.alm(1048351309))
        {
            return PermissionType.CREATE_MESSAGE_TYPE;
        }
        if (permissionName == FormatStrings.alm(1048351286))
        {
            return PermissionType.CREATE_PROCEDURE;
        }
        if (permissionName == FormatStrings.alm(1048351291))
        {
            return PermissionType.CREATE_QUEUE;
        }
        if (permissionName == FormatStrings.alm(1048351276))
        {
            return PermissionType.CREATE_ROLE;
        }
        if (permissionName == FormatStrings.alm(1048351249))
        {
            return PermissionType.CREATE_ROUTE;
        }
        if (permissionName == FormatStrings.alm(1048351258))
        {
            return PermissionType.CREATE_RULE;
        }
        if (permissionName == FormatStrings.alm(1048351247))
        {
            return PermissionType.CREATE_REMOTE_SERVICE_BINDING;
        }
        if (permissionName == FormatStrings.alm(1048351728))
        {
            return PermissionType.CREATE_CONTRACT;
        }
        if (permissionName == FormatStrings.alm(1048351717))
        {
            return PermissionType.CREATE_SYMMETRIC_KEY;
        }
        if (permissionName == FormatStrings.alm(1048351726))
        {
            return PermissionType.CREATE_SCHEMA;
        }
        if (permissionName == FormatStrings.alm(1048351699))
        {
            return PermissionType.CREATE_SYNONYM;
        }
        if (permissionName == FormatStrings.alm(1048351684))
        {
            return PermissionType.CREATE_SEQUENCE;
        }
        if (permissionName == FormatStrings.alm(1048351689))
        {
            return PermissionType.CREATE_SERVER_ROLE;
        }
        if (permissionName == FormatStrings.alm(1048351666))
        {
            return PermissionType.CREATE_SERVICE;
        }
        if (permissionName == FormatStrings.alm(1048351655))
        {
            return PermissionType.CREATE_TABLE;
        }
        if (permissionName == FormatStrings.alm(1048351656))
        {
            return PermissionType.CREATE_TRACE_EVENT_NOTIFICATION;
        }
        if (permissionName == FormatStrings.alm(1048351645))
        {
            return PermissionType.CREATE_TYPE;
        }
        if (permissionName == FormatStrings.alm(1048351622))
        {
            return PermissionType.CREATE_VIEW;
        }
        if (permissionName == FormatStrings.alm(1048351627))
        {
            return PermissionType.CREATE_XML_SCHEMA_COLLECTION;
        }
        // The data-access permissions from here to the end of the chain follow the same rule as
        // the earlier entries: exact text only, with no partial or prefix matching.
        if (permissionName == FormatStrings.alm(1048351612))
        {
            return PermissionType.DELETE;
        }
        if (permissionName == FormatStrings.alm(1048351585))
        {
            return PermissionType.EXECUTE;
        }
        if (permissionName == FormatStrings.alm(1048351594))
        {
            return PermissionType.IMPERSONATE;
        }
        if (permissionName == FormatStrings.alm(1048351583))
        {
            return PermissionType.INSERT;
        }
        if (permissionName == FormatStrings.alm(1048351552))
        {
            return PermissionType.RECEIVE;
        }
        if (permissionName == FormatStrings.alm(1048351541))
        {
            return PermissionType.REFERENCES;
        }
        if (permissionName == FormatStrings.alm(1048351550))
        {
            return PermissionType.SHUTDOWN;
        }
        if (permissionName == FormatStrings.alm(1048351523))
        {
            return PermissionType.SELECT;
        }
        if (permissionName == FormatStrings.alm(1048351508))
        {
            return PermissionType.SEND;
        }
        if (permissionName == FormatStrings.alm(1048351513))
        {
            return PermissionType.SHOWPLAN;
        }
        if (permissionName == FormatStrings.alm(1048351490))
        {
            return PermissionType.SUBSCRIBE_QUERY_NOTIFICATIONS;
        }
        if (permissionName == FormatStrings.alm(1048350967))
        {
            return PermissionType.TAKE_OWNERSHIP;
        }
        if (permissionName == FormatStrings.alm(1048350968))
        {
            return PermissionType.UPDATE;
        }
        if (permissionName == FormatStrings.alm(1048350957))
        {
            return PermissionType.VIEW_DEFINITION;
        }
        if (permissionName == FormatStrings.alm(1048350934))
        {
            return PermissionType.VIEW_ANY_DEFINITION;
        }
        if (permissionName == FormatStrings.alm(1048350939))
        {
            return PermissionType.VIEW_CHANGE_TRACKING;
        }
        if (permissionName == FormatStrings.alm(1048350924))
        {
            return PermissionType.VIEW_ANY_DATABASE;
        }
        if (permissionName == FormatStrings.alm(1048350897))
        {
            return PermissionType.VIEW_DATABASE_STATE;
        }
        if (permissionName == FormatStrings.alm(1048350906))
        {
            return PermissionType.VIEW_SERVER_STATE;
        }
        if (permissionName == FormatStrings.alm(1048350895))
        {
            return PermissionType.EXTERNAL_ACCESS_ASSEMBLY;
        }
        if (permissionName == FormatStrings.alm(1048350864))
        {
            return PermissionType.UNSAFE_ASSEMBLY;
        }
        // Reached only when none of the 95 codes matched. The unmatched name goes into the
        // exception message between the shared leading text and this method's own trailing text.
        throw new InvalidCastException(FormatStrings.alm(1048351966) + permissionName + FormatStrings.alm(1048350853));
    }
    /// <summary>
    /// Same lookup pattern for securable class descriptions: 28 coded comparisons, tested in order,
    /// plus one literal case. Unlike the other permission converters, one input is accepted without
    /// a code lookup.
    /// </summary>
    public static PermissionClass ToPermissionClass(string securableClassDesc)
    {
        // Tested before any FormatStrings lookup, so an empty description always yields ROOT
        // instead of throwing. A null description does not equal the empty string, so it does not
        // match here and goes on to the coded comparisons.
        if (securableClassDesc == "")
        {
            return PermissionClass.ROOT;
        }
        if (securableClassDesc == FormatStrings.alm(1048350844))
        {
            return PermissionClass.APPLICATION_ROLE;
        }
        if (securableClassDesc == FormatStrings.alm(1048350805))
        {
            return PermissionClass.ASSEMBLY;
        }
        if (securableClassDesc == FormatStrings.alm(1048350810))
        {
            return PermissionClass.ASYMMETRIC_KEY;
        }
        if (securableClassDesc == FormatStrings.alm(1048350769))
        {
            return PermissionClass.AVAILABILITY_GROUP;
        }
        if (securableClassDesc == FormatStrings.alm(1048350760))
        {
            return PermissionClass.CERTIFICATE;
        }
        if (securableClassDesc == FormatStrings.alm(1048350746))
        {
            return PermissionClass.CONTRACT;
        }
        if (securableClassDesc == FormatStrings.alm(1048350731))
        {
            return PermissionClass.DATABASE;
        }
        if (securableClassDesc == FormatStrings.alm(1048351224))
        {
            return PermissionClass.DATABASE_SCOPED_CREDENTIAL;
        }
        if (securableClassDesc == FormatStrings.alm(1048351195))
        {
            return PermissionClass.ENDPOINT;
        }
        if (securableClassDesc == FormatStrings.alm(1048351176))
        {
            return PermissionClass.FULLTEXT_CATALOG;
        }
        if (securableClassDesc == FormatStrings.alm(1048351137))
        {
            return PermissionClass.FULLTEXT_STOPLIST;
        }
        if (securableClassDesc == FormatStrings.alm(1048351129))
        {
            return PermissionClass.LOGIN;
        }
        if (securableClassDesc == FormatStrings.alm(1048351117))
        {
            return PermissionClass.MESSAGE_TYPE;
        }
        if (securableClassDesc == FormatStrings.alm(1048351102))
        {
            return PermissionClass.OBJECT;
        }
        if (securableClassDesc == FormatStrings.alm(1048351085))
        {
            return PermissionClass.REMOTE_SERVICE_BINDING;
        }
        if (securableClassDesc == FormatStrings.alm(1048351040))
        {
            return PermissionClass.ROLE;
        }
        if (securableClassDesc == FormatStrings.alm(1048351029))
        {
            return PermissionClass.ROUTE;
        }
        if (securableClassDesc == FormatStrings.alm(1048351033))
        {
            return PermissionClass.SCHEMA;
        }
        if (securableClassDesc == FormatStrings.alm(1048351020))
        {
            return PermissionClass.SEARCH_PROPERTY_LIST;
        }
        if (securableClassDesc == FormatStrings.alm(1048350977))
        {
            return PermissionClass.SERVER;
        }
        if (securableClassDesc == FormatStrings.alm(1048354548))
        {
            return PermissionClass.SERVER_ROLE;
        }
        if (securableClassDesc == FormatStrings.alm(1048354534))
        {
            return PermissionClass.SERVICE;
        }
        if (securableClassDesc == FormatStrings.alm(1048354516))
        {
            return PermissionClass.SYMMETRIC_KEY;
        }
        if (securableClassDesc == FormatStrings.alm(1048354496))
        {
            return PermissionClass.TYPE;
        }
        if (securableClassDesc == FormatStrings.alm(1048354485))
        {
            return PermissionClass.USER;
        }
        if (securableClassDesc == FormatStrings.alm(1048354494))
        {
            return PermissionClass.XML_SCHEMA_COLLECTION;
        }
        // Text that matches none of the coded entries, in letter case or any other detail, falls
        // through to the throw below.
        if (securableClassDesc == FormatStrings.alm(1048354450))
        {
            return PermissionClass.EXTERNAL_LANGUAGE;
        }
        if (securableClassDesc == FormatStrings.alm(1048354442))
        {
            return PermissionClass.CREDENTIAL;
        }
        // Same shape of exception as the other permission converters, with its own trailing text,
        // so the three converters' messages differ only after the input value.
        throw new InvalidCastException(FormatStrings.alm(1048351966) + securableClassDesc + FormatStrings.alm(1048354405));
    }
    /// <summary>
    /// Loads a schema-scoped object from a row. The parent depends on the row's parent-object id.
    /// Zero means the object belongs directly to its schema; any other value means it belongs to
    /// another object. The object's SqlObjectType is read but never set here, so the caller must
    /// assign it before this call, otherwise the path follows whatever type the object already
    /// holds.
    /// </summary>
    public static void LoadSqlObject(IDataReader reader, SqlObject sqlObject, int dbScope, string targetPath)
    {
        int parentObjectId = SqlHelper.GetValue<int>(reader, FormatStrings.alm(1048354399));
        int schemaId = SqlHelper.GetValue<int>(reader, FormatStrings.alm(1048354356));
        ObjectId parentId;
        // Worked cases: parent 0 with schema 1 gives ParentId {Id 1, Schema, dbScope}, while
        // parent 245 gives {Id 245, Object, dbScope}. The schema id is ignored in the second case.
        // Both parent ids carry dbScope, unlike the one from LoadDatabaseObject.
        if (parentObjectId == 0)
        {
            parentId = new ObjectId
            {
                Id = schemaId,
                Type = ObjectType.Schema,
                DbScope = dbScope
            };
        }
        else
        {
            parentId = new ObjectId
            {
                Id = parentObjectId,
                Type = ObjectType.Object,
                DbScope = dbScope
            };
        }
        // Uses the three-argument base load, so the name comes from the default column code and
        // the owner is always read. The id comes from a fixed column instead of one the caller
        // passes in. Name has to be set here before BuildObjectPath reads it below.
        SecurityLoader.LoadSecurableObject(sqlObject, FormatStrings.alm(1048354340), reader);
        // DbScope and ParentId are assigned after the base load. The base load does not write
        // either of them, so the parent chosen above is what remains on the object.
        sqlObject.DbScope = dbScope;
        sqlObject.ParentId = parentId;
        // Both names are read only to build the path. Which one appears depends on the type: a
        // trigger or constraint path uses parentName, while a view or table path uses only
        // schemaName.
        string schemaName = SqlHelper.GetValue<string>(reader, FormatStrings.alm(1048354324));
        string parentName = SqlHelper.GetValue<string>(reader, FormatStrings.alm(1048354310));
        // A type without a case in BuildObjectPath makes the path an empty string, and it is
        // stored here as it is.
        sqlObject.Path = SecurityLoader.BuildObjectPath(sqlObject.SqlObjectType, targetPath, schemaName, parentName, sqlObject.Name);
    }
    /// <summary>
    /// Maps an object type description to SqlObjectType through 30 ordinal comparisons, tested in
    /// order. Unlike the permission converters, it does not throw when nothing matches. It writes a
    /// warning that names both the description and the object and returns UNKNOWN, so the caller
    /// can carry on with the next row.
    /// </summary>
    public static SqlObjectType ToSqlObjectType(string objectTypeDesc, string objectName, CollectLogger log)
    {
        if (objectTypeDesc == FormatStrings.alm(1048354801))
        {
            return SqlObjectType.AGGREGATE_FUNCTION;
        }
        if (objectTypeDesc == FormatStrings.alm(1048354808))
        {
            return SqlObjectType.CHECK_CONSTRAINT;
        }
        if (objectTypeDesc == FormatStrings.alm(1048354787))
        {
            return SqlObjectType.DEFAULT_CONSTRAINT;
        }
        if (objectTypeDesc == FormatStrings.alm(1048354794))
        {
            return SqlObjectType.EDGE_CONSTRAINT;
        }
        if (objectTypeDesc == FormatStrings.alm(1048354781))
        {
            return SqlObjectType.EXTERNAL_TABLE;
        }
        if (objectTypeDesc == FormatStrings.alm(1048354756))
        {
            return SqlObjectType.FOREIGN_KEY_CONSTRAINT;
        }
        if (objectTypeDesc == FormatStrings.alm(1048354767))
        {
            return SqlObjectType.SQL_SCALAR_FUNCTION;
        }
        if (objectTypeDesc == FormatStrings.alm(1048354742))
        {
            return SqlObjectType.CLR_SCALAR_FUNCTION;
        }
        if (objectTypeDesc == FormatStrings.alm(1048354745))
        {
            return SqlObjectType.CLR_TABLE_VALUED_FUNCTION;
        }
        if (objectTypeDesc == FormatStrings.alm(1048354720))
        {
            return SqlObjectType.SQL_INLINE_TABLE_VALUED_FUNCTION;
        }
        if (objectTypeDesc == FormatStrings.alm(1048354731))
        {
            return SqlObjectType.INTERNAL_TABLE;
        }
        if (objectTypeDesc == FormatStrings.alm(1048354706))
        {
            return SqlObjectType.SQL_STORED_PROCEDURE;
        }
        if (objectTypeDesc == FormatStrings.alm(1048354693))
        {
            return SqlObjectType.CLR_STORED_PROCEDURE;
        }
        if (objectTypeDesc == FormatStrings.alm(1048354700))
        {
            return SqlObjectType.PLAN_GUIDE;
        }
        if (objectTypeDesc == FormatStrings.alm(1048354679))
        {
            return SqlObjectType.PRIMARY_KEY_CONSTRAINT;
        }
        if (objectTypeDesc == FormatStrings.alm(1048354686))
        {
            return SqlObjectType.RULE;
        }
        if (objectTypeDesc == FormatStrings.alm(1048354657))
        {
            return SqlObjectType.REPLICATION_FILTER_PROCEDURE;
        }
        if (objectTypeDesc == FormatStrings.alm(1048354664))
        {
            return SqlObjectType.SYSTEM_TABLE;
        }
        if (objectTypeDesc == FormatStrings.alm(1048354643))
        {
            return SqlObjectType.SEQUENCE_OBJECT;
        }
        if (objectTypeDesc == FormatStrings.alm(1048354650))
        {
            return SqlObjectType.SYNONYM;
        }
        if (objectTypeDesc == FormatStrings.alm(1048354637))
        {
            return SqlObjectType.SECURITY_POLICY;
        }
        if (objectTypeDesc == FormatStrings.alm(1048354612))
        {
            return SqlObjectType.SERVICE_QUEUE;
        }
        if (objectTypeDesc == FormatStrings.alm(1048354623))
        {
            return SqlObjectType.CLR_TRIGGER;
        }
        if (objectTypeDesc == FormatStrings.alm(1048354598))
        {
            return SqlObjectType.SQL_TABLE_VALUED_FUNCTION;
        }
        if (objectTypeDesc == FormatStrings.alm(1048354601))
        {
            return SqlObjectType.SQL_TRIGGER;
        }
        // Text that differs from a code in letter case or spacing does not match here and goes on
        // to the later tests, ending in the warning below.
        if (objectTypeDesc == FormatStrings.alm(1048354576))
        {
            return SqlObjectType.TABLE_TYPE;
        }
        if (objectTypeDesc == FormatStrings.alm(1048354587))
        {
            return SqlObjectType.USER_TABLE;
        }
        if (objectTypeDesc == FormatStrings.alm(1048354562))
        {
            return SqlObjectType.UNIQUE_CONSTRAINT;
        }
        if (objectTypeDesc == FormatStrings.alm(1048354037))
        {
            return SqlObjectType.VIEW;
        }
        if (objectTypeDesc == FormatStrings.alm(1048354044))
        {
            return SqlObjectType.EXTENDED_STORED_PROCEDURE;
        }
        // Only unmatched descriptions reach this line, and only here is log used. A null log
        // therefore causes a NullReferenceException just for unrecognised descriptions; matched
        // ones never touch it.
        log.TraceWarning(FormatStrings.alm(1048351966) + objectTypeDesc + FormatStrings.alm(1048354023) + objectName + FormatStrings.alm(1048354030));
        // UNKNOWN still has its own case in BuildObjectPath, so an object that could not be
        // classified still gets a non-empty path.
        return SqlObjectType.UNKNOWN;
    }
    /// <summary>
    /// Chooses a segment layout by type and passes it to JoinPrefixedParts, so every non-empty
    /// result starts with the fixed prefix and targetPath. Schema-level objects end in one segment
    /// made of schemaName, the separator and objectName. Objects owned by another object (check,
    /// default, edge, foreign key, primary key and unique constraints, and both kinds of trigger)
    /// put schemaName and parentName together in one segment and add objectName as a separate last
    /// segment. SECURITY_POLICY uses neither schemaName nor parentName.
    /// </summary>
    public static string BuildObjectPath(SqlObjectType type, string targetPath, string schemaName, string parentName, string objectName)
    {
        // Joins a schema name and an object name (or a parent name) inside a single segment. Its
        // code differs from the segment separator that JoinPrefixedParts uses. For a view v in
        // schema s, the last segment is s, then this separator, then v, all taken as one part.
        string separator = FormatStrings.alm(1048353960);
        switch (type)
        {
            // Each of the six function types uses the same first segment code, and each has its
            // own second segment code. That gives three parts after the prefix: the shared code,
            // the kind code, and schema plus separator plus name.
            case SqlObjectType.AGGREGATE_FUNCTION:
                return SecurityLoader.JoinPrefixedParts(targetPath, new string[]
                {
                    FormatStrings.alm(1048353985),
                    FormatStrings.alm(1048353969),
                    schemaName + separator + objectName
                });
            // Check, default, edge, primary key and unique constraints all use the same two
            // segment codes. These five types therefore give paths of the same shape, and only the
            // parent and object names tell them apart.
            case SqlObjectType.CHECK_CONSTRAINT:
                return SecurityLoader.JoinPrefixedParts(targetPath, new string[]
                {
                    FormatStrings.alm(1048353936),
                    schemaName + separator + parentName,
                    FormatStrings.alm(1048353927),
                    objectName
                });
            case SqlObjectType.CLR_SCALAR_FUNCTION:
                return SecurityLoader.JoinPrefixedParts(targetPath, new string[]
                {
                    FormatStrings.alm(1048353985),
                    FormatStrings.alm(1048353905),
                    schemaName + separator + objectName
                });
            // CLR, SQL, extended and replication-filter procedures all share one segment code and
            // produce a two-part tail. Two procedures of different kinds with the same schema and
            // name therefore get the same path.
            case SqlObjectType.CLR_STORED_PROCEDURE:
                return SecurityLoader.JoinPrefixedParts(targetPath, new string[]
                {
                    FormatStrings.alm(1048353899),
                    schemaName + separator + objectName
                });
            case SqlObjectType.CLR_TABLE_VALUED_FUNCTION:
                return SecurityLoader.JoinPrefixedParts(targetPath, new string[]
                {
                    FormatStrings.alm(1048353985),
                    FormatStrings.alm(1048353859),
                    schemaName + separator + objectName
                });
            // Triggers follow the constraint layout, but their third segment uses a code of their
            // own. CLR_TRIGGER and SQL_TRIGGER share that code, so both kinds of trigger sit at
            // the same level under their parent.
            case SqlObjectType.CLR_TRIGGER:
                return SecurityLoader.JoinPrefixedParts(targetPath, new string[]
                {
                    FormatStrings.alm(1048353936),
                    schemaName + separator + parentName,
                    FormatStrings.alm(1048353848),
                    objectName
                });
            case SqlObjectType.DEFAULT_CONSTRAINT:
                return SecurityLoader.JoinPrefixedParts(targetPath, new string[]
                {
                    FormatStrings.alm(1048353936),
                    schemaName + separator + parentName,
                    FormatStrings.alm(1048353927),
                    objectName
                });
            case SqlObjectType.EDGE_CONSTRAINT:
                return SecurityLoader.JoinPrefixedParts(targetPath, new string[]
                {
                    FormatStrings.alm(1048353936),
                    schemaName + separator + parentName,
                    FormatStrings.alm(1048353927),
                    objectName
                });
            // Uses the same two parts as USER_TABLE, so an external table and a user table with
            // the same schema and name map to the same path.
            case SqlObjectType.EXTERNAL_TABLE:
                return SecurityLoader.JoinPrefixedParts(targetPath, new string[]
                {
                    FormatStrings.alm(1048353936),
                    schemaName + separator + objectName
                });
            case SqlObjectType.EXTENDED_STORED_PROCEDURE:
                return SecurityLoader.JoinPrefixedParts(targetPath, new string[]
                {
                    FormatStrings.alm(1048353899),
                    schemaName + separator + objectName
                });
            // Same layout as the other constraints, but the third segment uses a code that differs
            // from the one shared by the five constraint types above.
            case SqlObjectType.FOREIGN_KEY_CONSTRAINT:
                return SecurityLoader.JoinPrefixedParts(targetPath, new string[]
                {
                    FormatStrings.alm(1048353936),
                    schemaName + separator + parentName,
                    FormatStrings.alm(1048353833),
                    objectName
                });
            // Internal and system tables add a fixed segment between the shared table segment and
            // the name, each with its own code. This puts them one level below user tables in the
            // path.
            case SqlObjectType.INTERNAL_TABLE:
                return SecurityLoader.JoinPrefixedParts(targetPath, new string[]
                {
                    FormatStrings.alm(1048353936),
                    FormatStrings.alm(1048353810),
                    schemaName + separator + objectName
                });
            case SqlObjectType.PLAN_GUIDE:
                return SecurityLoader.JoinPrefixedParts(targetPath, new string[]
                {
                    FormatStrings.alm(1048353795),
                    schemaName + separator + objectName
                });
            case SqlObjectType.PRIMARY_KEY_CONSTRAINT:
                return SecurityLoader.JoinPrefixedParts(targetPath, new string[]
                {
                    FormatStrings.alm(1048353936),
                    schemaName + separator + parentName,
                    FormatStrings.alm(1048353927),
                    objectName
                });
            case SqlObjectType.REPLICATION_FILTER_PROCEDURE:
                return SecurityLoader.JoinPrefixedParts(targetPath, new string[]
                {
                    FormatStrings.alm(1048353899),
                    schemaName + separator + objectName
                });
            case SqlObjectType.RULE:
                return SecurityLoader.JoinPrefixedParts(targetPath, new string[]
                {
                    FormatStrings.alm(1048354301),
                    schemaName + separator + objectName
                });
            // The only case here that ignores both schemaName and parentName: two fixed segments
            // followed by the bare objectName. Two policies with the same name in different
            // schemas therefore get the same path.
            case SqlObjectType.SECURITY_POLICY:
                return SecurityLoader.JoinPrefixedParts(targetPath, new string[]
                {
                    FormatStrings.alm(1048352370),
                    FormatStrings.alm(1048354273),
                    objectName
                });
            case SqlObjectType.SEQUENCE_OBJECT:
                return SecurityLoader.JoinPrefixedParts(targetPath, new string[]
                {
                    FormatStrings.alm(1048354265),
                    schemaName + separator + objectName
                });
            // Service queues and table types, below, each use two fixed segments before the schema
            // plus name segment, giving three parts after the prefix.
            case SqlObjectType.SERVICE_QUEUE:
                return SecurityLoader.JoinPrefixedParts(targetPath, new string[]
                {
                    FormatStrings.alm(1048354249),
                    FormatStrings.alm(1048354212),
                    schemaName + separator + objectName
                });
            case SqlObjectType.SQL_INLINE_TABLE_VALUED_FUNCTION:
                return SecurityLoader.JoinPrefixedParts(targetPath, new string[]
                {
                    FormatStrings.alm(1048353985),
                    FormatStrings.alm(1048354219),
                    schemaName + separator + objectName
                });
            case SqlObjectType.SQL_SCALAR_FUNCTION:
                return SecurityLoader.JoinPrefixedParts(targetPath, new string[]
                {
                    FormatStrings.alm(1048353985),
                    FormatStrings.alm(1048354189),
                    schemaName + separator + objectName
                });
            case SqlObjectType.SQL_STORED_PROCEDURE:
                return SecurityLoader.JoinPrefixedParts(targetPath, new string[]
                {
                    FormatStrings.alm(1048353899),
                    schemaName + separator + objectName
                });
            case SqlObjectType.SQL_TABLE_VALUED_FUNCTION:
                return SecurityLoader.JoinPrefixedParts(targetPath, new string[]
                {
                    FormatStrings.alm(1048353985),
                    FormatStrings.alm(1048354169),
                    schemaName + separator + objectName
                });
            case SqlObjectType.SQL_TRIGGER:
                return SecurityLoader.JoinPrefixedParts(targetPath, new string[]
                {
                    FormatStrings.alm(1048353936),
                    schemaName + separator + parentName,
                    FormatStrings.alm(1048353848),
                    objectName
                });
            case SqlObjectType.SYNONYM:
                return SecurityLoader.JoinPrefixedParts(targetPath, new string[]
                {
                    FormatStrings.alm(1048354138),
                    schemaName + separator + objectName
                });
            case SqlObjectType.SYSTEM_TABLE:
                return SecurityLoader.JoinPrefixedParts(targetPath, new string[]
                {
                    FormatStrings.alm(1048353936),
                    FormatStrings.alm(1048354123),
                    schemaName + separator + objectName
                });
            case SqlObjectType.TABLE_TYPE:
                return SecurityLoader.JoinPrefixedParts(targetPath, new string[]
                {
                    FormatStrings.alm(1048354110),
                    FormatStrings.alm(1048354082),
                    schemaName + separator + objectName
                });
            case SqlObjectType.UNIQUE_CONSTRAINT:
                return SecurityLoader.JoinPrefixedParts(targetPath, new string[]
                {
                    FormatStrings.alm(1048353936),
                    schemaName + separator + parentName,
                    FormatStrings.alm(1048353927),
                    objectName
                });
            case SqlObjectType.USER_TABLE:
                return SecurityLoader.JoinPrefixedParts(targetPath, new string[]
                {
                    FormatStrings.alm(1048353936),
                    schemaName + separator + objectName
                });
            case SqlObjectType.VIEW:
                return SecurityLoader.JoinPrefixedParts(targetPath, new string[]
                {
                    FormatStrings.alm(1048354076),
                    schemaName + separator + objectName
                });
            // Objects that ToSqlObjectType could not classify get a path under their own segment
            // code, so they stay separate from every known layout.
            case SqlObjectType.UNKNOWN:
                return SecurityLoader.JoinPrefixedParts(targetPath, new string[]
                {
                    FormatStrings.alm(1048354048),
                    schemaName + separator + objectName
                });
            // Any SqlObjectType value without a case above returns an empty string rather than
            // throwing. LoadSqlObject stores that empty string as the Path.
            default:
                return string.Empty;
        }
    }
    /// <summary>
    /// Loads a server-level endpoint. The id comes from a fixed column, the name from the default
    /// column, the owner is always read, and the parent is Server with Id 0. Three byte columns and
    /// a bool are then read. Any byte outside its converter's range throws InvalidCastException,
    /// and the endpoint keeps whatever fields were already written before that point.
    /// </summary>
    public static void LoadEndPoint(EndPoint endPoint, IDataReader reader)
    {
        SecurityLoader.LoadServerObject(endPoint, FormatStrings.alm(1048353526), reader);
        // Built with JoinParts rather than JoinPrefixedParts, so the path has no prefix or target
        // path: two fixed segments, a value read from the row, and the endpoint name. It must come
        // after LoadServerObject, which sets the Name used as the last segment.
        endPoint.Path = SecurityLoader.JoinParts(new string[]
        {
            FormatStrings.alm(1048353504),
            FormatStrings.alm(1048353503),
            SqlHelper.GetValue<string>(reader, FormatStrings.alm(1048353487)),
            endPoint.Name
        });
        // The conversions run in order: protocol, then type, then state, then IsAdmin. If an
        // earlier conversion throws, none of the later fields are set.
        endPoint.Protocol = SecurityLoader.ToEndPointProtocol(SqlHelper.GetValue<byte>(reader, FormatStrings.alm(1048353471)));
        endPoint.EndPointType = SecurityLoader.ToEndPointType(SqlHelper.GetValue<byte>(reader, FormatStrings.alm(1048352497)));
        endPoint.State = SecurityLoader.ToEndPointState(SqlHelper.GetValue<byte>(reader, FormatStrings.alm(1048353452)));
        endPoint.IsAdmin = SqlHelper.GetValue<bool>(reader, FormatStrings.alm(1048353424));
    }
    /// <summary>
    /// Accepts 1 to 5; 0 and any value above 5 throw. For example, 2 gives TCP. The message is
    /// built with string.Format from a template shared with the other numeric converters. The raw
    /// byte and this converter's own text are filled into the template.
    /// </summary>
    private static EndPointProtocol ToEndPointProtocol(byte protocol)
    {
        switch (protocol)
        {
            case 1:
                return EndPointProtocol.HTTP;
            case 2:
                return EndPointProtocol.TCP;
            case 3:
                return EndPointProtocol.NAMED_PIPES;
            case 4:
                return EndPointProtocol.SHARED_MEMORY;
            case 5:
                return EndPointProtocol.VIA;
            default:
                throw new InvalidCastException(string.Format(FormatStrings.alm(1048353416), protocol, FormatStrings.alm(1048353384)));
        }
    }
    /// <summary>
    /// Accepts 1 to 4, for example 3 gives SERVICE_BROKER. As with the protocol, 0 is not a valid
    /// code and throws, as does anything above 4.
    /// </summary>
    private static EndPointType ToEndPointType(byte endPointType)
    {
        switch (endPointType)
        {
            case 1:
                return EndPointType.SOAP;
            case 2:
                return EndPointType.TSQL;
            case 3:
                return EndPointType.SERVICE_BROKER;
            case 4:
                return EndPointType.DATABASE_MIRRORING;
            default:
                throw new InvalidCastException(string.Format(FormatStrings.alm(1048353416), endPointType, FormatStrings.alm(1048353345)));
        }
    }
    /// <summary>
    /// Unlike the protocol and type converters, the state codes start at 0: 0 STARTED, 1 STOPPED, 2
    /// DISABLED. Any value from 3 up throws with this converter's own message text.
    /// </summary>
    private static EndPointState ToEndPointState(byte state)
    {
        switch (state)
        {
            case 0:
                return EndPointState.STARTED;
            case 1:
                return EndPointState.STOPPED;
            case 2:
                return EndPointState.DISABLED;
            default:
                throw new InvalidCastException(string.Format(FormatStrings.alm(1048353416), state, FormatStrings.alm(1048353330)));
        }
    }
    /// <summary>
    /// Takes an int rather than a byte and accepts 0 to 3, for example 3 gives WINDOWS. Negative
    /// values and values above 3 reach the default branch and throw InvalidCastException through
    /// the same shared message template.
    /// </summary>
    public static DbPrincipalAuthType ToDbPrincipalAuthType(int number)
    {
        switch (number)
        {
            case 0:
                return DbPrincipalAuthType.NONE;
            case 1:
                return DbPrincipalAuthType.INSTANCE;
            case 2:
                return DbPrincipalAuthType.DATABASE;
            case 3:
                return DbPrincipalAuthType.WINDOWS;
            default:
                throw new InvalidCastException(string.Format(FormatStrings.alm(1048353416), number, FormatStrings.alm(1048353326)));
        }
    }
}
