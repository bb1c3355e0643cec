/*
 * Imports database security data from a snapshot, one segment at a time. The segment hooks
 * (GetSiteCollections, ImportSiteCollectionObjects, OnScImportError,
 * CreateSiteCollectionImportException) resolve each segment to its ImportContext through
 * segmentInfos. The importer keeps lookup tables and result sets as fields shared across segments.
 * PostImportSegments later reads two of them, PendingMembers and ContainerMembers, to write
 * membership links between different computers. The rest of the type is fixed lists of permission
 * classes and object types, two SID hex strings built once in the static constructor, and
 * factories that set up ACL-entry enumerators without running them.
 */
using Ellavan.Common.Sit;
using Ellavan.Common.SitLib.GroupMembers;
using Ellavan.SQLA.Sit.Snapshot.Reader;
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Upload.Importer;
using Ellavan.Common.SitLib.Upload.Importer.Common;
using Ellavan.Common.SitLib.Utils;
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Upload;
using Ellavan.SQLA.Sit.Upload.DataBase.ConfRep;
using Ellavan.SQLA.Sit.Upload.Importer.Permissions;
using Ellavan.SQLA.Sit.Upload.Importer.ServerInstance;
using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Metadata.W3cXsd2001;
using System.Security.Principal;

internal partial class ImportTypes : CommonImporter
{
	private ISnapshotReader snapshotReader;
	protected ConfRepObjectBuilder2 ObjectBuilder;
	protected ConfRepObjectBuilder ObjectFactory;
	protected int ImportSequence;
	protected List<SessionToken> Principals = new List<SessionToken>();
	/// <summary>
	/// Membership targets grouped by context. PostImportSegments links pending principals to these
	/// tokens, skipping contexts on the pending principal's own computer.
	/// </summary>
	protected Dictionary<ImportContext, ICollection<SessionToken>> ContainerMembers = new Dictionary<ImportContext, ICollection<SessionToken>>();
	/// <summary>
	/// Principals waiting to be linked, grouped by context. Each one is linked to container members
	/// on every other computer once all segments are imported.
	/// </summary>
	protected Dictionary<ImportContext, ICollection<SessionToken>> PendingMembers = new Dictionary<ImportContext, ICollection<SessionToken>>();
	protected Dictionary<int, ImportOptions> ObjectRecords = new Dictionary<int, ImportOptions>();
	protected HashSet<int> ImportedIds = new HashSet<int>();
	protected Dictionary<int, bool> ObjectFlags = new Dictionary<int, bool>();
	private HashSet<int> processedIds = new HashSet<int>();
	private HashSet<int> ExtendedMemberIds = new HashSet<int>();
	/// <summary>
	/// Each id in this set is passed to WriteEffectiveMemberships at the end of PostImportSegments.
	/// </summary>
	private HashSet<int> pendingRemovalIds = new HashSet<int>();
	private Dictionary<int, SessionToken> PrincipalNodesById = new Dictionary<int, SessionToken>();
	private Dictionary<string, SessionToken> principalsByName = new Dictionary<string, SessionToken>();
	private Dictionary<string, SessionToken> principalsBySid = new Dictionary<string, SessionToken>();
	/// <summary>
	/// Maps each segment to its context. The indexer lookups in the segment hooks throw
	/// KeyNotFoundException for a segment that has no entry here.
	/// </summary>
	private Dictionary<CommonImporter.ISegmentInfo, ImportContext> segmentInfos = new Dictionary<CommonImporter.ISegmentInfo, ImportContext>();
	protected SessionToken ControlNode;
	protected SessionToken GroupPrincipal;
	private MembershipBag membershipBag = new MembershipBag();
	private Dictionary<SettingsSource, int> idByKey = new Dictionary<SettingsSource, int>();
	protected SessionToken AlterNode;
	protected SessionToken ServerLoginPrincipal;
	protected SessionToken DatabaseUserPrincipal;
	protected SessionToken ApplicationRolePrincipal;
	protected SessionToken CertificatePrincipal;
	protected SessionToken AliasPrincipal;
	protected SessionToken FixedRolePrincipal;
	protected SessionToken ContainerPrincipal;
	protected SessionToken DefaultPrincipal;
	protected Version ServerVersion;
	protected bool IncludeSystemObjects = false;
	protected bool SkipHiddenObjects = false;
	private IDictionary<ConfRepACLType, IDictionary<SecurableTarget, ICollection<global::AclEntry>>> aclsByType;
	protected ImportOptions RootSegment;
	private global::ImportContext pendingQueue;
	private TargetSet permissionResolver = new TargetSet();

	private HashSet<string> loadedSqlTexts = new HashSet<string>();
	/// <summary>
	/// Uses PermissionKeyComparer, so two keys that the comparer treats as equal count as one
	/// reported error.
	/// </summary>
	private HashSet<PermissionKey> ReportedErrors = new HashSet<PermissionKey>(new PermissionKeyComparer());
	/// <summary>
	/// Keyed and compared with AceEqualityComparer, so exceptions that the comparer treats as equal
	/// share one entry.
	/// </summary>
	private Dictionary<ObjectReferenceException, ObjectReferenceException> ReportedObjectErrors = new Dictionary<ObjectReferenceException, ObjectReferenceException>(new AceEqualityComparer());
	/// <summary>
	/// Hex text of the binary form of well-known SIDs, set once by the static constructor.
	/// </summary>
	private static readonly string worldSidHex;
	private static readonly string authenticatedUsersSidHex;

	/// <summary>
	/// Fixed version thresholds, stored as major.minor: 12.0 and 11.0.
	/// </summary>
	private static readonly Version sql2014Version = new Version(12, 0);
	private static readonly Version minimumVersion = new Version(11, 0);

	/// <summary>
	/// Permission classes at server scope, such as endpoints, logins and databases. Logins mapped
	/// to a certificate or key are included as their own subclass.
	/// </summary>
	private static readonly ICollection<SecurableTarget> ServerPermissionScopes = new List<SecurableTarget>
	{
		PermissionClass.ENDPOINT,
		PermissionClass.AVAILABILITY_GROUP,
		PermissionClass.DATABASE,
		PermissionClass.LOGIN,
		SecurableSubClasses.LoginMappedToCertOrKey,
		PermissionClass.SERVER_ROLE,
		PermissionClass.CREDENTIAL,
	};

	/// <summary>
	/// Permission classes that live inside a database, including users, roles, schemas, keys and
	/// certificates.
	/// </summary>
	private static readonly ICollection<SecurableTarget> DatabasePermissionScopes = new List<SecurableTarget>
	{
		PermissionClass.USER,
		SecurableSubClasses.UserMappedToCertOrKey,
		PermissionClass.ROLE,
		PermissionClass.APPLICATION_ROLE,
		PermissionClass.REMOTE_SERVICE_BINDING,
		PermissionClass.SEARCH_PROPERTY_LIST,
		PermissionClass.ASSEMBLY,
		PermissionClass.ROUTE,
		PermissionClass.MESSAGE_TYPE,
		PermissionClass.FULLTEXT_CATALOG,
		PermissionClass.SYMMETRIC_KEY,
		PermissionClass.ASYMMETRIC_KEY,
		PermissionClass.SCHEMA,
		PermissionClass.CONTRACT,
		PermissionClass.SERVICE,
		PermissionClass.FULLTEXT_STOPLIST,
		PermissionClass.CERTIFICATE,
		PermissionClass.DATABASE_SCOPED_CREDENTIAL,
		PermissionClass.EXTERNAL_LANGUAGE,
	};

	/// <summary>
	/// Securable kinds found inside a schema. Object subclasses such as tables, views and
	/// procedures are listed separately, with the general OBJECT class last.
	/// </summary>
	private static readonly ICollection<SecurableTarget> SchemaPermissionScopes = new List<SecurableTarget>
	{
		SecurableSubClasses.ScalarOrAggregateFunction,
		SecurableSubClasses.StoredProcedure,
		SecurableSubClasses.ServiceQueue,
		SecurableSubClasses.Synonym,
		SecurableSubClasses.Sequence,
		SecurableSubClasses.SecurityPolicy,
		SecurableSubClasses.SystemTable,
		SecurableSubClasses.InternalTable,
		SecurableSubClasses.Table,
		SecurableSubClasses.View,
		SecurableSubClasses.ClrOrMultiStatementTvf,
		SecurableSubClasses.InlineTvf,
		PermissionClass.TYPE,
		PermissionClass.XML_SCHEMA_COLLECTION,
		PermissionClass.OBJECT,
	};

	private static readonly ObjectIdComparer defaultSidComparer = new ObjectIdComparer();
	private static readonly SecurableObjectIdComparer defaultScopeComparer = new SecurableObjectIdComparer();

	/// <summary>
	/// Only table-shaped object kinds are included: system, internal, user and external tables,
	/// table types, views, and the three kinds of table-valued function.
	/// </summary>
	private static readonly List<SqlObjectType> supportedObjectTypes = new List<SqlObjectType>
	{
		SqlObjectType.SYSTEM_TABLE,
		SqlObjectType.INTERNAL_TABLE,
		SqlObjectType.USER_TABLE,
		SqlObjectType.EXTERNAL_TABLE,
		SqlObjectType.TABLE_TYPE,
		SqlObjectType.VIEW,
		SqlObjectType.CLR_TABLE_VALUED_FUNCTION,
		SqlObjectType.SQL_TABLE_VALUED_FUNCTION,
		SqlObjectType.SQL_INLINE_TABLE_VALUED_FUNCTION,
	};

	/// <summary>
	/// Builds each SID from its WellKnownSidType with no domain, copies its bytes into a buffer
	/// sized by BinaryLength, and renders the bytes as hex text with SoapHexBinary.
	/// </summary>
	static ImportTypes()
	{
		SecurityIdentifier worldSid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
		byte[] binary = new byte[worldSid.BinaryLength];
		worldSid.GetBinaryForm(binary, 0);
		worldSidHex = new SoapHexBinary(binary).ToString();

		SecurityIdentifier authenticatedUsersSid = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);
		binary = new byte[authenticatedUsersSid.BinaryLength];
		authenticatedUsersSid.GetBinaryForm(binary, 0);
		authenticatedUsersSidHex = new SoapHexBinary(binary).ToString();
	}

	/// <summary>
	/// The name, data manager, state switcher, cancellation token and logger go to CommonImporter;
	/// only the snapshot reader is kept here.
	/// </summary>
	public ImportTypes(string name, BulkDataManager dataManager, ImportStateSwitcher stateSwitcher, ISnapshotReader reader, ICancellationToken cancellationToken, ITraceLogger logger)
		: base(name, dataManager, stateSwitcher, cancellationToken, logger)
	{
		snapshotReader = reader;
	}

	/// <summary>
	/// Reports a schema problem as a SnapshotSchemaViolationException through RaiseImportErrorEvent
	/// with the given severity. The exception is raised as an event, not thrown.
	/// </summary>
	protected void ReportSchemaViolation(SeverityLevel severity, string name, string details, int code)
	{
		RaiseImportErrorEvent(severity, new Ellavan.SQLA.Sit.Upload.Importer.ServerInstance.SnapshotSchemaViolationException(name, details, code));
	}

	protected override void ImportSiteCollectionObjects(CommonImporter.ISegmentInfo segment)
	{
		// Throws if the segment was never registered in segmentInfos.
		ImportContext id = segmentInfos[segment];
		// A new, empty group id list is handed to ImportSegmentObjects for each segment.
		List<Guid> groupIds = new List<Guid>();
		ImportSegmentObjects(id, groupIds);
	}

	protected override void OnScImportError(CommonImporter.ISegmentInfo sc, Exception ex)
	{
		ImportContext info = segmentInfos[sc];
		// Logs the database name, then the server name, then the exception, through the format
		// string with that id.
		trace.TraceError(FormatStrings.Get(1048370437), new object[]
		{
				info.GetDatabaseName(),
				info.GetServerName(),
				ex
		});
	}

	/// <summary>
	/// Orders segments so system databases come before all others. Insert(0) reverses the order of
	/// system databases among themselves: system A and B, then user C, in dictionary order give [B,
	/// A, C].
	/// </summary>
	protected override ICollection<CommonImporter.ISegmentInfo> GetSiteCollections()
	{
		var list = new List<CommonImporter.ISegmentInfo>();
		foreach (KeyValuePair<CommonImporter.ISegmentInfo, ImportContext> kp in segmentInfos)
		{
			if (IsSystemDatabase(kp.Value.GetDatabase()))
			{
				// The context object itself is put in the list, not the dictionary key.
				list.Insert(0, kp.Value);
			}
			else
			{
				list.Add(kp.Value);
			}
		}

		return list;
	}

	protected override Exception CreateSiteCollectionImportException(CommonImporter.ISegmentInfo si, Exception ex)
	{
		ImportContext info = segmentInfos[si];
		// Wraps the failure with the server name, database name and server id of the segment's
		// context.
		return new SiteCollectionImportException(info.GetServerName(), info.GetDatabaseName(), info.GetServer().Id, ex);
	}

	/// <summary>
	/// Empty override: the base membership step has nothing to do for this importer.
	/// </summary>
	protected override void ImportSharedScopeMembership()
	{ }

	/// <summary>
	/// Empty override, so this step does nothing here either.
	/// </summary>
	protected override void ImportSiteCollectionScopeMembership()
	{ }

	/// <summary>
	/// Writes cross-computer membership links. For each pending principal, it walks
	/// ContainerMembers and writes one link per distinct token found in contexts whose
	/// ConfObjectComputerName differs from the principal's own.
	/// </summary>
	protected override void PostImportSegments()
	{
		foreach (var conf in PendingMembers)
		{
			foreach (var principal in conf.Value)
			{
				// Cleared for each principal, so duplicates are suppressed per principal and not
				// across principals. Example: P on computer X, contexts Y{t1,t2} and Z{t2} give
				// P→t1 and P→t2 once each, while context X is skipped.
				var descendants = new HashSet<Guid>();
				foreach (var descendantConf in ContainerMembers)
				{
					// Members on the principal's own computer are skipped.
					if (descendantConf.Key.ConfObjectComputerName == conf.Key.ConfObjectComputerName)
					{
						continue;
					}

					foreach (var descendant in descendantConf.Value)
					{
						if (descendants.Contains(descendant.GetToken()))
						{
							continue;
						}

						ConfRepWriter.WriteEffectiveMembership(principal.GetToken(), descendant.GetToken());
						descendants.Add(descendant.GetToken());
					}
				}
			}
		}

		// Runs only after every pending principal has been linked.
		foreach (int serverIdForMembers in pendingRemovalIds)
		{
			WriteEffectiveMemberships(serverIdForMembers);
		}
	}

	/// <summary>
	/// These factories all follow one pattern. Each creates an enumerator with the argument -2,
	/// copies the arguments onto it and returns it without enumerating it here. The entries
	/// themselves come from the enumerator classes.
	/// </summary>
	private IEnumerable<KeyValuePair<int, ICollection<global::AclEntry>>> EnumerateIdEntries(ICollection<int> ids, int ownerId, TargetSet provider)
	{
		// Keeps the id collection and owner id alongside the TargetSet that supplies ACL entries.
		IdEntriesEnumerator enumerator = new IdEntriesEnumerator(-2);
		enumerator.Ids = ids;
		enumerator.OwnerId = ownerId;
		enumerator.Provider = provider;
		return enumerator;
	}

	private static IEnumerable<KeyValuePair<int, ICollection<global::AclEntry>>> EnumerateGroupEntries(ICollection<int> ids, int ownerId, TargetSet provider)
	{
		GroupEntriesEnumerator enumerator = new GroupEntriesEnumerator(-2);
		enumerator.Ids = ids;
		enumerator.OwnerId = ownerId;
		enumerator.Provider = provider;
		return enumerator;
	}

	/// <summary>
	/// Id-range variant: stores the first and last ids with the TargetSet context.
	/// </summary>
	private static IEnumerable<KeyValuePair<int, ICollection<global::AclEntry>>> EnumerateSegmentEntries(int firstId, int lastId, TargetSet context)
	{
		IndexedEntryEnumerator enumerator = new IndexedEntryEnumerator(-2);
		enumerator.FirstId = firstId;
		enumerator.LastId = lastId;
		enumerator.Context = context;
		return enumerator;
	}

	/// <summary>
	/// Stores offset and length with the TargetSet source.
	/// </summary>
	private static IEnumerable<KeyValuePair<int, ICollection<global::AclEntry>>> EnumerateNamedEntries(int offset, int length, TargetSet source)
	{
		ObjectIdEntryEnumeratorB enumerator = new ObjectIdEntryEnumeratorB(-2);
		enumerator.Offset = offset;
		enumerator.Length = length;
		enumerator.Source = source;
		return enumerator;
	}

	/// <summary>
	/// Stores start and end with the TargetSet source.
	/// </summary>
	private static IEnumerable<KeyValuePair<int, ICollection<global::AclEntry>>> EnumerateTypedEntries(int start, int end, TargetSet source)
	{
		ObjectIdEntryEnumeratorC enumerator = new ObjectIdEntryEnumeratorC(-2);
		enumerator.Start = start;
		enumerator.End = end;
		enumerator.Source = source;
		return enumerator;
	}

	/// <summary>
	/// Keeps a reference to this importer, so enumeration can use importer state together with the
	/// supplied lookup maps, context and TargetSet.
	/// </summary>
	private IEnumerable<KeyValuePair<SecurableKey, ICollection<global::AclEntry>>> EnumeratePrincipalEntries(IDictionary<int, SessionToken> groupsById, IDictionary<ObjectId, SecurableKey> objectPermissions, IDictionary<ObjectId, AclEntry> objectAcls, ImportContext context, TargetSet rightsResolver)
	{
		ObjectIdEnumerator enumerator = new ObjectIdEnumerator(-2);
		enumerator.Importer = this;
		enumerator.GroupsById = groupsById;
		enumerator.ObjectPermissions = objectPermissions;
		enumerator.ObjectAcls = objectAcls;
		enumerator.Context = context;
		enumerator.RightsResolver = rightsResolver;
		return enumerator;
	}

	/// <summary>
	/// Also keeps this importer, with the securable permission map and the set of allowed ids.
	/// </summary>
	private IEnumerable<KeyValuePair<SecurableKey, ICollection<global::AclEntry>>> EnumerateSecurableEntries(IDictionary<SecurableObjectId, SecurableKey> securableObjectPermissions, HashSet<int> allowedIds)
	{
		SecurableEntriesEnumerator enumerator = new SecurableEntriesEnumerator(-2);
		enumerator.Importer = this;
		enumerator.SecurableObjectPermissions = securableObjectPermissions;
		enumerator.AllowedIds = allowedIds;
		return enumerator;
	}

	/// <summary>
	/// Keeps a parent scope key and the source pairs of checks and keys to enumerate under it.
	/// </summary>
	private static IEnumerable<KeyValuePair<SecurableKey, ICollection<global::AclEntry>>> EnumerateChildEntries(SecurableKey scope, IEnumerable<KeyValuePair<AccessCheckBase, SecurableKey>> source, TargetSet context)
	{
		ChildEntriesEnumerator enumerator = new ChildEntriesEnumerator(-2);
		enumerator.Scope = scope;
		enumerator.Source = source;
		enumerator.Context = context;
		return enumerator;
	}

	/// <summary>
	/// Keeps a key, the ids to exclude and a scope map with the TargetSet source.
	/// </summary>
	private static IEnumerable<KeyValuePair<int, ICollection<global::AclEntry>>> EnumerateMemberEntries(SecurableKey key, ICollection<int> excludedIds, IDictionary<AccessCheckBase, SecurableKey> scopes, TargetSet source)
	{
		CollectionEnumerable enumerator = new CollectionEnumerable(-2);
		enumerator.Key = key;
		enumerator.ExcludedIds = excludedIds;
		enumerator.Scopes = scopes;
		enumerator.Source = source;
		return enumerator;
	}

	/// <summary>
	/// Keeps a record key and owner id with the TargetSet provider.
	/// </summary>
	private static IEnumerable<KeyValuePair<SecurableKey, ICollection<global::AclEntry>>> EnumerateObjectEntries(SecurableKey record, int ownerId, TargetSet provider)
	{
		DatabaseEntriesEnumerable enumerator = new DatabaseEntriesEnumerable(-2);
		enumerator.Record = record;
		enumerator.OwnerId = ownerId;
		enumerator.Provider = provider;
		return enumerator;
	}

	/// <summary>
	/// Keeps a key and an offset with the TargetSet source.
	/// </summary>
	private static IEnumerable<KeyValuePair<SecurableKey, ICollection<global::AclEntry>>> EnumerateOwnedEntries(SecurableKey key, int offset, TargetSet source)
	{
		SecurableKeyEnumerator enumerator = new SecurableKeyEnumerator(-2);
		enumerator.Key = key;
		enumerator.Offset = offset;
		enumerator.Source = source;
		return enumerator;
	}

	/// <summary>
	/// Keeps a range and a filter flag with the TargetSet source.
	/// </summary>
	private static IEnumerable<KeyValuePair<int, ICollection<global::AclEntry>>> EnumerateFlaggedEntries(int start, int end, bool hasFilter, TargetSet source)
	{
		ObjectIdEntryEnumerator enumerator = new ObjectIdEntryEnumerator(-2);
		enumerator.Start = start;
		enumerator.End = end;
		enumerator.HasFilter = hasFilter;
		enumerator.Source = source;
		return enumerator;
	}

	/// <summary>
	/// Keeps minimum and maximum ids with the TargetSet source.
	/// </summary>
	private static IEnumerable<KeyValuePair<int, ICollection<global::AclEntry>>> EnumerateIndexedEntries(int minId, int maxId, TargetSet sourceItems)
	{
		IdEnumerator enumerator = new IdEnumerator(-2);
		enumerator.MinId = minId;
		enumerator.MaxId = maxId;
		enumerator.SourceItems = sourceItems;
		return enumerator;
	}

	/// <summary>
	/// Keeps a resource id and a permission class. The minorId argument is stored in the
	/// enumerator's Offset field.
	/// </summary>
	private static IEnumerable<KeyValuePair<int, ICollection<global::AclEntry>>> EnumerateClassEntries(int resourceId, SecurableTarget permissionClass, int minorId, TargetSet owner)
	{
		ClassEntriesEnumerator enumerator = new ClassEntriesEnumerator(-2);
		enumerator.ResourceId = resourceId;
		enumerator.PermissionClass = permissionClass;
		enumerator.Offset = minorId;
		enumerator.Owner = owner;
		return enumerator;
	}
}
