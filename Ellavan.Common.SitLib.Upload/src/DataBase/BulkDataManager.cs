/*
 * Buffers configuration objects, property values, ACLs, memberships, nested sets, risk links and
 * SQL permissions in memory, then sends them to the database in batches as DataTables through a
 * bulk copy manager. A session must be opened first, with InitializeSession or one of the
 * zero-session initializers, because writes and actions check the session id. Each queued item
 * triggers CheckBulker, which sends any queue over its limit, and Flush sends the rest. Object and
 * property-value ids come from counters in the shared Indexes instance. Type, property, computer
 * and item ids come from caches that ask the database on a miss. Cancelling the token cancels the
 * database operator.
 */
namespace Ellavan.Common.SitLib.Upload.DataBase
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Diagnostics;
	using System.Globalization;
	using System.Linq;
	using System.Threading;
	using Ellavan.Common.SitLib.Upload.DataBase.ConfRep;
	using Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting;
	using Ellavan.Common.SitLib.Upload.Properties;
	using Ellavan.Common.SitLib.Utils;


	public partial class BulkDataManager : IDisposable
	{
		#region Data

		/// <summary>
		/// Database name passed to the operator when a session is created or looked up.
		/// </summary>
		private readonly string dbName;
		/// <summary>
		/// GUID of this importer instance; it is used in session lookups and as the first part of
		/// every temporary table name built by GenerateTableName.
		/// </summary>
		private readonly Guid instanceUniqueId;
		/// <summary>
		/// Holds the connection string given to the constructor; SendRow passes it to the bulk copy
		/// manager on every batch.
		/// </summary>
		private readonly string domain;

		/// <summary>
		/// Raw data file version range, passed on to the bulk copy manager factory.
		/// </summary>
		private readonly int minRawDataFileVersion;
		private readonly int maxRawDataFileVersion;

		/// <summary>
		/// Wrapper that database calls are run through; the constructor falls back to invoking the
		/// action directly when none is supplied.
		/// </summary>
		private readonly Action<Action> bulkOperationMethod;

		private readonly ITraceLogger traceLogger;

		/// <summary>
		/// Site id passed to the operator when sessions are added or the zero session is looked up.
		/// </summary>
		private readonly int zeroSessionSiteId;
		private readonly IBulkInitiator bulkInitiator;
		/// <summary>
		/// Upper bound for object and property-value ids, checked by CheckSessionIdConstraints; a
		/// negative value turns the check off.
		/// </summary>
		private readonly int limitIds32;
		private readonly ICancellationToken cancellationToken;
		/// <summary>
		/// Registration of BulkCopyAndAllInsertsCancel on the token's wait handle; it is
		/// unregistered in Dispose and when the constructor fails.
		/// </summary>
		private readonly RegisteredWaitHandle cancellationRegisteredWaitHandle;
		private readonly ConstraintCheck constraintCheck;

		private readonly IBulkCopyManager bulkCopyManager;

		/// <summary>
		/// Passed to the operator's item and object delete calls.
		/// </summary>
		private AclForeignKeyInfo aclForeignKeyInfo;
		/// <summary>
		/// Sum of the Size of objects queued since the last object batch; it is compared with
		/// ConfObjectsMaxBulkSize and reset by WriteObjects.
		/// </summary>
		private int bulkSize;

		/// <summary>
		/// Selects which DataTable schema CreateTable builds.
		/// </summary>
		private enum eTables
		{
			ConfObjects,
			ConfPropertyValues,
			ConfSecurityACL,
			ConfSecurityObjects,
			SubjectOnObjectPermissions,
			ConfSubjectMembership,
			ConfObjectsRisks,
			SQLPermissions,
			ConfObjectNestedSets
		}

		/// <summary>
		/// Rows sent so far per destination table name; SendRow adds to it, and TableRows exposes a
		/// copy.
		/// </summary>
		private Dictionary<string, long> writerRowsInTable = new Dictionary<string, long>();

		/// <summary>
		/// One queued object with its id, its parent id (-1 for none) and whether that parent id
		/// goes to the imported-parent column.
		/// </summary>
		private class ObjectsInfo
		{
			internal IConfRepObjectValue2 icrov;
			internal int id = -1;
			internal int owner = -1;
			internal bool parentImported;
		}
		private List<ObjectsInfo> objectList = new List<ObjectsInfo>();

		/// <summary>
		/// Links an object id to an ACL id, with the inherited flag that is written to
		/// confSecurityObjects.
		/// </summary>
		private class SecurityObjectInfo
		{
			internal int objectId;
			internal Guid aclId;
			internal bool inherited;
		}
		private List<SecurityObjectInfo> securityList = new List<SecurityObjectInfo>();

		/// <summary>
		/// A queued ACL; when existingACL is true only its entries are written, not a new
		/// confSecurityACL row.
		/// </summary>
		private class SecurityAclInfo
		{
			internal IConfRepSecurityValue2 acl;
			internal Guid aclId;
			internal bool existingACL;
		}
		private List<SecurityAclInfo> aclList = new List<SecurityAclInfo>();
		/// <summary>
		/// Number of security entries in the ACLs queued in aclList; the ACL batch is sent when it
		/// reaches SubjectOnOjbectBulkCount.
		/// </summary>
		private int acesCount = 0;

		private class SubjectMembershipInfo
		{
			internal Guid member;
			internal Guid group;
		}
		private List<SubjectMembershipInfo> subjectMembershipList = new List<SubjectMembershipInfo>();

		private class NestedSetsInfo
		{
			internal int itemId;
			internal int objectId;
			internal int treeId;
			internal int leftIndex;
			internal int rightIndex;
			internal int level;
		}
		private List<NestedSetsInfo> nestedSetsList = new List<NestedSetsInfo>();

		/// <summary>
		/// Holds three masks of at most 11 values each, as WriteSqlPermission enforces; only the
		/// first three values of each reach the table.
		/// </summary>
		private class SqlPermissionInfo
		{
			internal int aceId;
			internal int grantorObjectId;
			internal int[] grantMask;
			internal int[] grantWithGrantMask;
			internal int[] denyMask;
		}
		private List<SqlPermissionInfo> sqlPermissionList = new List<SqlPermissionInfo>();

		private class RiskAssesmentInfo
		{
			internal int objectId;
			internal int raReportId;
		}
		private List<RiskAssesmentInfo> raList = new List<RiskAssesmentInfo>();

		/// <summary>
		/// Destination table name for role privileges, used by CreatePrivilegeTable and passed to
		/// the operator.
		/// </summary>
		private string tableName = "Privileges";

		/// <summary>
		/// Number of Privileges{n} columns; FillRoles rejects masks that need more ints than this
		/// and uses the last column as a marker.
		/// </summary>
		private int privilegesMaskLength = 24;

		/// <summary>
		/// Id counters for the current session; -1 means not set, and an incremented id is the last
		/// used value plus one.
		/// </summary>
		private class Indexes : ICloneable
		{
			private int sessionId = -1;
			private int objectId = -1;
			private int propertyValueId = -1;

			internal int SessionId
			{
				get { return this.sessionId; }
			}

			internal int ObjectId
			{
				get { return this.objectId; }
			}

			internal int PropertyValueId
			{
				get { return this.propertyValueId; }
			}

			#region Public Functions

			internal void SetSessionId(int value)
			{
				this.sessionId = value;
			}
			
			internal void SetObjectId(int value)
			{
				this.objectId = value;
			}

			internal void SetPropertyValueId(int value)
			{
				this.propertyValueId = value;
			}

			/// <summary>
			/// A shallow copy is enough because all state is ints, so a snapshot does not change
			/// when the original's counters move on.
			/// </summary>
			public object Clone()
			{
				return base.MemberwiseClone();
			}

			#endregion
		}
		/// <summary>
		/// Live counters used by every write and action.
		/// </summary>
		private Indexes indexes = new Indexes();
		/// <summary>
		/// Snapshot taken by InitializeZeroSessionIncrementalUpdate; ObjectCount subtracts its
		/// ObjectId.
		/// </summary>
		private Indexes zeroSessionIndexes = new Indexes();

		#region IDs Cache

		/// <summary>
		/// Caches of database ids keyed by name; computer, item and SQL principal names compare
		/// case-insensitively, while type names compare case-sensitively.
		/// </summary>
		private Dictionary<string, int> objectTypeIds = new Dictionary<string, int>();
		/// <summary>
		/// Keys combine the original and display property names and are compared by
		/// PropertyComparer.
		/// </summary>
		private Dictionary<PropertyKey, int> objectPropertyIds = new Dictionary<PropertyKey, int>(new PropertyComparer());
		private Dictionary<string, int> computerIds = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		private Dictionary<string, int> itemIds = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		private Dictionary<string, int> sqlServicePrincipalIds = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

		#endregion

		private readonly IDatabaseOperator dataBaseOperator;

		#endregion

		#region Initialization

		/// <summary>
		/// Creates a new instance of <see cref="BulkDataManager"/> using specified components.
		/// </summary>
		internal BulkDataManager(string connectionString, string dbName, Guid sessionSource, Action<Action> invokeAction, int minRawDataFileVersion, int maxRawDataFileVersion, ConstraintCheck constraintCheck, SitImportOptions.BulkImportLimits bulkImportLimits, int siteId, IBulkInitiator bulkInitiator, ITraceLogger sessionUploader, ICancellationToken cancellationToken, int limitIds32, ICreationPolicy<IDatabaseOperator> databaseOperatorFactory, IBulkCopyManagerFactory bulkCopyManagerFactory, AclForeignKeyInfo aclForeignKeyInfo)
		{
			this.dbName = dbName;
			this.instanceUniqueId = sessionSource;
			this.domain = connectionString;

			this.minRawDataFileVersion = minRawDataFileVersion;
			this.maxRawDataFileVersion = maxRawDataFileVersion;

			// With no wrapper supplied, actions run inline on the calling thread.
			this.bulkOperationMethod = invokeAction ?? (action => action());
			this.traceLogger = sessionUploader;
			this.constraintCheck = constraintCheck;

			this.BulkLimits = bulkImportLimits;
			this.zeroSessionSiteId = siteId;
			this.bulkInitiator = bulkInitiator;
			this.limitIds32 = limitIds32;
			this.aclForeignKeyInfo = aclForeignKeyInfo;

			try
			{
				// The operator is created inside the try so that a later failure closes its
				// connection through DisposeOperator before the exception is rethrown.
				this.dataBaseOperator = databaseOperatorFactory.Create();

				if (cancellationToken == null)
				{
					// The null check comes after the operator is created, so a missing token still
					// goes through the cleanup in the catch block.
					throw new ArgumentNullException("cancellationToken", string.Empty);
				}

				this.bulkCopyManager = bulkCopyManagerFactory.Create(minRawDataFileVersion, maxRawDataFileVersion, constraintCheck, this.bulkOperationMethod, sessionUploader);
				this.cancellationToken = cancellationToken;
				// An infinite timeout (-1) with executeOnlyOnce true makes the callback run once,
				// when the token's wait handle is signalled.
				this.cancellationRegisteredWaitHandle = ThreadPool.RegisterWaitForSingleObject(cancellationToken.WaitHandle, this.BulkCopyAndAllInsertsCancel, null, -1, true);
			}
			catch (Exception)
			{
				this.DisposeOperator();
				if (this.cancellationRegisteredWaitHandle != null)
				{
					this.cancellationRegisteredWaitHandle.Unregister(null);
				}

				throw;
			}			
		}

		public SitImportOptions.BulkImportLimits BulkLimits
		{
			get { return this.bulkLimits; }
			set { this.bulkLimits = value; }
		}
		private SitImportOptions.BulkImportLimits bulkLimits;

		public IDictionary<string, long> TableRows
		{
			get
			{
				// Returns a copy, so callers such as FillRoles can compare counts before and after
				// a send without seeing later changes.
				return new Dictionary<string, long>(this.writerRowsInTable);
			}
		}

		/// <summary>
		/// Runs on a thread-pool thread when cancellation is signalled and cancels whatever the
		/// database operator is running.
		/// </summary>
		private void BulkCopyAndAllInsertsCancel(object state, bool timedOut)
		{
			this.dataBaseOperator.Cancel();
		}

		#endregion

		#region Public Functions

		#region Data

		/// <summary>
		/// Writes <see cref="IConfRepObjectValue2"/> to <see cref="BulkDataManager"/>.
		/// </summary>
		/// <param name="icrov2">
		/// <para>Type: <see cref="IConfRepObjectValue2"/></para>
		/// <para>Out-of-Process object to write.</para>
		/// </param>
		/// <param name="objectId">
		/// <para>Type: <see cref="int"/></para>
		/// <para>Object id weakly assigned by some Out-of-Process factory.</para>
		/// </param>
		public void AddObjectData(int objectId, IConfRepObjectValue2 icrov2)
		{
			// Only values carrying a ConfRepObject are accepted; property values on their own are
			// rejected.
			if (icrov2.ConfRepObject == null)
			{
				throw new ArgumentException(Resources.ICRObjectValue2IsNotCorrectlyFilled);
			}

			// The caller's id is wrapped in an ObjectIdInfo, and no parent is recorded.
			this.Write(icrov2, new ObjectIdInfo(objectId), new ObjectIdInfo(IdSourceType.None), false);
		}

		public void Write(int objectId, IConfRepObjectValue2 icrov2)
		{
			if (icrov2.ConfRepObject == null)
			{
				throw new ArgumentException(Resources.ICRObjectValue2IsNotCorrectlyFilled);
			}

			this.Write(icrov2, new ObjectIdInfo(objectId), new ObjectIdInfo(IdSourceType.None), false);
		}

		/// <summary>
		/// Writes <see cref="IConfRepObjectValue2"/> to <see cref="BulkDataManager"/> and returns its assigned id.
		/// </summary>
		/// <param name="icrov2">
		/// <para>Type: <see cref="IConfRepObjectValue2"/></para>
		/// <para>Out-of-Process object to write.</para>
		/// </param>
		/// <returns>
		/// <para>Type: <see cref="int"/></para>
		/// <para>Id of written object.</para>
		/// </returns>
		public int Write(IConfRepObjectValue2 icrov2)
		{
			// Takes the next id from the session's object counter; after InitializeSession sets
			// the counter to -1, the first call returns 0.
			return this.Write(icrov2, new ObjectIdInfo(IdSourceType.Increment), new ObjectIdInfo(IdSourceType.None), false).Id;
		}

		public int Write(IConfRepObjectValue2 icrov2, int parentId)
		{
			// The new object gets the next counter id and parentImported is true, so a recorded
			// parent id is written to parentConfRepObjectID by FillConfObjects.
			return this.Write(icrov2, new ObjectIdInfo(IdSourceType.Increment), new ObjectIdInfo(parentId), true).Id;
		}

		/// <summary>
		/// Queues one object and returns its id, plus its parent id when one was recorded.
		/// </summary>
		public WriteResult Write(IConfRepObjectValue2 icrov2, ObjectIdInfo idInfo, ObjectIdInfo parentIdInfo, bool parentImported)
		{
			ObjectsInfo objectsInfo = new ObjectsInfo
			{
				icrov = icrov2
			};

			int newId;
			// Increment consumes the next value of the shared object counter, Explicit uses the
			// caller's id and None is rejected; any other source leaves the id at -1.
			switch (idInfo.IdSource)
			{
				case IdSourceType.Increment:
					newId = this.indexes.ObjectId + 1;
					this.indexes.SetObjectId(newId);
					objectsInfo.id = newId;
					break;

				case IdSourceType.Explicit:
					objectsInfo.id = idInfo.Id;
					break;

				case IdSourceType.None:
					throw new ArgumentOutOfRangeException("idInfo.IdSource", idInfo.IdSource, null);

				default:
					break;
			}

			// An Increment parent also consumes a counter value, so when both are Increment and
			// the counter is 10, the child gets 11 and the parent 12. None leaves owner at -1,
			// which means no parent.
			switch (parentIdInfo.IdSource)
			{
				case IdSourceType.Increment:
					newId = this.indexes.ObjectId + 1;
					this.indexes.SetObjectId(newId);
					objectsInfo.owner = newId;
					break;

				case IdSourceType.Explicit:
					objectsInfo.owner = parentIdInfo.Id;
					break;

				case IdSourceType.None:
					objectsInfo.owner = -1;
					break;
			}

			objectsInfo.parentImported = parentImported;
			this.objectList.Add(objectsInfo);
			// Adding Size to bulkSize lets a batch go out when the total payload passes its limit,
			// not only the object count.
			this.bulkSize += icrov2.Size;

			// May send the batch at once, including this object.
			this.CheckBulker();

			// The WriteResult carries the parent id only when one was set.
			return objectsInfo.owner == -1
				? new WriteResult(objectsInfo.id)
				: new WriteResult(objectsInfo.id, objectsInfo.owner);
		}

		/// <summary>
		/// Writes <see cref="IConfRepSecurityValue2"/> to <see cref="BulkDataManager"/>.
		/// </summary>
		/// <param name="aclIdToAcl">
		/// <para>Type: <see cref="IEnumerable{T}"/> of <see cref="KeyValuePair{TKey,TValue}"/> where TKey is <see cref="Guid"/> and TValue is <see cref="IConfRepSecurityValue2"/></para>
		/// <para>Dictionary of identifiers and <see cref="IConfRepSecurityValue2"/>.</para>
		/// </param>
		/// <param name="existingAcl">
		/// <para>Type: <see cref="bool"/></para>
		/// <para>Existing ACL of this object.</para>
		/// </param>
		public void WriteSecurity(IEnumerable<KeyValuePair<Guid, IConfRepSecurityValue2>> aclIdToAcl, bool existingAcl)
		{
			// CheckBulker runs after each ACL, so a large input can send several ACL batches
			// during this loop.
			foreach (KeyValuePair<Guid, IConfRepSecurityValue2> kvp in aclIdToAcl)
			{
				SecurityAclInfo securityInfo = new SecurityAclInfo
				{
					acl = kvp.Value,
					aclId = kvp.Key,
					existingACL = existingAcl
				};

				this.aclList.Add(securityInfo);
				// Entries are counted rather than ACLs because each entry becomes one
				// subjectOnObjectPermissions row.
				this.acesCount += securityInfo.acl.SecurityEntries.Count;

				this.CheckBulker();
			}
		}

		/// <summary>
		/// Writes relations between <see cref="Guid"/> identifiers of <see cref="IConfRepSecurityValue2"/> and <see langword="int"/> identifiers of objects that use this ACL (it can be more than once for each ACL).
		/// </summary>
		/// <param name="aclIdToAcl">
		/// <para>Type: <see cref="IEnumerable{T}"/> of <see cref="KeyValuePair{TKey,TValue}"/> where TKey is <see cref="Guid"/> and TValue is <see cref="IConfRepSecurityValue2"/></para>
		/// <para>Dictionary of all unique ACLs in this session.</para>
		/// </param>
		/// <param name="objectToAclId">
		/// <para>Type: <see cref="IEnumerable{T}"/> of <see cref="KeyValuePair{TKey,TValue}"/> where TKey is <see cref="int"/> and TValue is <see cref="Guid"/></para>
		/// <para>Relation from some object with known id to ACL with known id.</para>
		/// </param>
		/// <param name="permissionRoots">
		/// <para>Type: <see cref="ICollection{T}"/> of <see cref="int"/></para>
		/// <para>Collection of identifiers of objects that are owner of objects that use this ACL.</para>
		/// </param>
		public void WriteSecurity(IEnumerable<KeyValuePair<int, Guid>> objectToAclId, IEnumerable<KeyValuePair<Guid, IConfRepSecurityValue2>> aclIdToAcl, ICollection<int> permissionRoots)
		{
			// The set gives fast lookups and collapses duplicate roots.
			HashSet<int> roots = new HashSet<int>(permissionRoots);

			// The ACLs are queued as new, so each one gets a confSecurityACL row when sent.
			this.WriteSecurity(aclIdToAcl, false);

			foreach (KeyValuePair<int, Guid> kvp in objectToAclId)
			{
				// Objects listed as permission roots are marked not inherited; every other object
				// is marked inherited.
				bool isInherited = !roots.Contains(kvp.Key);

				SecurityObjectInfo securityInfo = new SecurityObjectInfo
				{
					objectId = kvp.Key,
					aclId = kvp.Value,
					inherited = isInherited
				};

				this.securityList.Add(securityInfo);
				this.CheckBulker();
			}
		}

		/// <summary>
		/// Works like the overload above, except that one inherited flag applies to every object
		/// link.
		/// </summary>
		public void WriteSecurity(IEnumerable<KeyValuePair<int, Guid>> objectToAclId, IEnumerable<KeyValuePair<Guid, IConfRepSecurityValue2>> aclIdToAcl, bool inherited)
		{
			this.WriteSecurity(aclIdToAcl, false);

			foreach (KeyValuePair<int, Guid> kvp in objectToAclId)
			{
				SecurityObjectInfo securityInfo = new SecurityObjectInfo
				{
					objectId = kvp.Key,
					aclId = kvp.Value,
					inherited = inherited
				};

				this.securityList.Add(securityInfo);
				this.CheckBulker();
			}
		}

		/// <summary>
		/// Queues a link between an object and a risk report, storing the enum as its int value.
		/// </summary>
		public void WriteRiskAssesmentData(RiskAssessmentReports raReportId, int objectId)
		{
			RiskAssesmentInfo raInfo = new RiskAssesmentInfo
			{
				objectId = objectId,
				raReportId = (int)raReportId
			};

			this.raList.Add(raInfo);
			this.CheckBulker();
		}

		public void WriteSqlPermission(int aceId, int grantorObjectId, int[] grantMask, int[] grantWithGrantMask, int[] denyMask)
		{
			// Each mask may hold at most 11 values; a longer array throws before anything is
			// queued.
			if (grantMask.Length > 11)
			{
				throw new ArgumentOutOfRangeException("Length of grantMask is to long. It must be less than or equal 11", grantMask.Length, null);
			}
			if (grantWithGrantMask.Length > 11)
			{
				throw new ArgumentOutOfRangeException("Length of grantWithGrantMask is to long. It must be less than or equal 11", grantWithGrantMask.Length, null);
			}
			if (denyMask.Length > 11)
			{
				throw new ArgumentOutOfRangeException("Length of denyMask is to long. It must be less than or equal 11", denyMask.Length, null);
			}

			SqlPermissionInfo sqlPermissionInfo = new SqlPermissionInfo
			{
				aceId = aceId,
				grantorObjectId = grantorObjectId,
				grantMask = grantMask,
				grantWithGrantMask = grantWithGrantMask,
				denyMask = denyMask
			};

			this.sqlPermissionList.Add(sqlPermissionInfo);
			this.CheckBulker();
		}

		#region Write Implementations

		/// <summary>
		/// Builds confRepObjects and confRepPropertyValues rows for the batch and sends both tables
		/// in one SendRow call.
		/// </summary>
		private void WriteObjectsImplementation(IList<ObjectsInfo> objectsInfoList, Indexes indexes)
		{
			// Throws if no session is open, then hands PerformBulkCreate to the bulk initiator.
			this.CheckSessionId();
			this.CheckBulkInited();

			DataTable confObjects = null;
			DataTable confPropertyValues = null;

			try
			{
				confObjects = CreateTable(eTables.ConfObjects);
				confPropertyValues = CreateTable(eTables.ConfPropertyValues);

				foreach (ObjectsInfo o in objectsInfoList)
				{
					// An error in one object is logged and that object is skipped, so the rest of
					// the batch still goes out; the token is checked first, so a failure during
					// cancellation ends the batch instead of being logged.
					try
					{
						IConfRepObjectValue2 icrov = o.icrov;
						if (icrov.ConfRepObject != null)
						{
							// Lookups inside FillConfObjects may call the database to register new
							// type, computer or item names.
							this.FillConfObjects(confObjects, icrov.ConfRepObject, o.id, o.owner, o.parentImported, indexes.SessionId);
						}

						foreach (IConfRepObjectPropertyValue ropv in icrov.PropertyValues)
						{
							// The property-value counter moves before the row is built, so ids
							// continue from the last one (after InitializeSession the first value
							// gets 0). A failure after this line still uses up the id.
							indexes.SetPropertyValueId(indexes.PropertyValueId + 1);

							this.FillConfPropertyValues(confPropertyValues, ropv, indexes.PropertyValueId, o.id, indexes.SessionId);
						}
					}
					catch (OperationCanceledException)
					{
						throw;
					}
					catch (Exception ex)
					{
						this.cancellationToken.ThrowIfCancellationRequested();

						this.traceLogger.TraceError(ex.ToString());
					}
				}

				// Both tables are sent even when empty; SendRow then adds zero to the row counts.
				this.SendRow(new[] { confObjects, confPropertyValues }, new[] { confObjects.TableName, confPropertyValues.TableName });
			}
			finally
			{
				// perform cleanup, since writing could not do it because of bulk operations
				if (confObjects != null)
				{
					confObjects.Dispose();
				}

				if (confPropertyValues != null)
				{
					confPropertyValues.Dispose();
				}
			}
		}

		/// <summary>
		/// Sends every queued membership as a confSubjectMembership row; subjHelpMemID is left
		/// unset.
		/// </summary>
		private void WriteSubjectMemberschip(IList<SubjectMembershipInfo> subjectMembershipInfoList, Indexes indexes)
		{
			this.CheckSessionId();
			this.CheckBulkInited();

			DataTable confSubjectMembership = null;

			try
			{
				confSubjectMembership = CreateTable(eTables.ConfSubjectMembership);

				foreach (SubjectMembershipInfo o in subjectMembershipInfoList)
				{
					FillConfSubjectMembership(confSubjectMembership, o.member, o.group, indexes.SessionId);
				}

				this.SendRow(new[] { confSubjectMembership }, new[] { confSubjectMembership.TableName });
			}
			finally
			{
				if (confSubjectMembership != null)
				{
					confSubjectMembership.Dispose();
				}
			}
		}

		/// <summary>
		/// Unlike the other writers, this returns without checking the session or starting a bulk
		/// operation when there is nothing to send.
		/// </summary>
		private void WriteObjectsNestedSets(IList<NestedSetsInfo> nestedSetsInfoList, Indexes indexes)
		{
			if (!nestedSetsInfoList.Any())
			{
				return;
			}
			this.CheckSessionId();
			this.CheckBulkInited();

			DataTable confObjectsNestedSets = null;

			try
			{
				confObjectsNestedSets = CreateTable(eTables.ConfObjectNestedSets);

				foreach (NestedSetsInfo o in nestedSetsInfoList)
				{
					FillConfObjectsNestedSets(confObjectsNestedSets, o.itemId, o.treeId, o.objectId, o.leftIndex, o.rightIndex, o.level, indexes.SessionId);

				}

				this.SendRow(new[] { confObjectsNestedSets }, new[] { confObjectsNestedSets.TableName });
			}
			finally
			{
				if (confObjectsNestedSets != null)
				{
					confObjectsNestedSets.Dispose();
				}
			}
		}

		/// <summary>
		/// Writes one confObjectsRisks row per queued link.
		/// </summary>
		private void WriteRiskAssesmentData(IList<RiskAssesmentInfo> raList, Indexes indexes)
		{
			this.CheckSessionId();
			this.CheckBulkInited();

			DataTable confObjectsRisks = null;

			try
			{
				confObjectsRisks = CreateTable(eTables.ConfObjectsRisks);

				foreach (RiskAssesmentInfo ra in raList)
				{
					FillConfObjectsRisks(confObjectsRisks, ra.objectId, ra.raReportId, indexes.SessionId);
				}

				this.SendRow(new[] { confObjectsRisks }, new[] { confObjectsRisks.TableName });
			}
			finally
			{
				if (confObjectsRisks != null)
				{
					confObjectsRisks.Dispose();
				}
			}
		}

		/// <summary>
		/// Writes one SQLPermissions row per queued entry; permission columns that the masks do not
		/// cover keep their default of 0.
		/// </summary>
		private void WriteSqlPermissions(IList<SqlPermissionInfo> sqlPermissionList, Indexes indexes)
		{
			this.CheckSessionId();
			this.CheckBulkInited();

			DataTable sqlPermissions = null;

			try
			{
				sqlPermissions = CreateTable(eTables.SQLPermissions);

				foreach (SqlPermissionInfo sqlInfo in sqlPermissionList)
				{
					FillSqlPermissions(sqlPermissions, sqlInfo, indexes.SessionId);
				}

				this.SendRow(new[] { sqlPermissions }, new[] { sqlPermissions.TableName });
			}
			finally
			{
				if (sqlPermissions != null)
				{
					sqlPermissions.Dispose();
				}
			}
		}

		/// <summary>
		/// ACL rows, object-to-ACL links and ACL entries go out together in one call, with the ACL
		/// table first in the array.
		/// </summary>
		private void WriteSecurityImplementation(IList<SecurityAclInfo> aclInfoList, IList<SecurityObjectInfo> securityInfoList, Indexes indexes)
		{
			this.CheckSessionId();
			this.CheckBulkInited();

			DataTable confSecurityObjects = null;
			DataTable subjectOnObjectPermissions = null;
			DataTable confSecurityACL = null;

			try
			{
				confSecurityObjects = CreateTable(eTables.ConfSecurityObjects);
				subjectOnObjectPermissions = CreateTable(eTables.SubjectOnObjectPermissions);
				confSecurityACL = CreateTable(eTables.ConfSecurityACL);

				foreach (SecurityAclInfo aclInfo in aclInfoList)
				{
					// ACLs flagged as existing skip the confSecurityACL row, but their entries are
					// still written under the same ACL id.
					if (!aclInfo.existingACL)
					{
						// AclType goes into xmlWhoCreated, and originalDataString is always empty.
						FillConfSecurityACL(confSecurityACL, aclInfo.aclId, indexes.SessionId, aclInfo.acl.AclType, string.Empty);
					}

					foreach (IConfRepSecurityEntry securityEntry in aclInfo.acl.SecurityEntries)
					{
						this.FillConfSubjectOnObjectPermissions(subjectOnObjectPermissions, aclInfo.aclId, indexes.SessionId, securityEntry);
					}
				}

				foreach (SecurityObjectInfo securityInfo in securityInfoList)
				{
					FillConfObjectSecurity(confSecurityObjects, securityInfo.objectId, securityInfo.aclId, indexes.SessionId, securityInfo.inherited);
				}

				this.SendRow(new[] { confSecurityACL, confSecurityObjects, subjectOnObjectPermissions },
								new[] { confSecurityACL.TableName, confSecurityObjects.TableName, subjectOnObjectPermissions.TableName });
			}
			finally
			{
				if (confSecurityObjects != null)
				{
					confSecurityObjects.Dispose();
				}

				if (subjectOnObjectPermissions != null)
				{
					subjectOnObjectPermissions.Dispose();
				}

				if (confSecurityACL != null)
				{
					confSecurityACL.Dispose();
				}
			}
		}
		#endregion

		#endregion

		#region IDs

		/// <summary>
		/// Uploads the names to a temporary table, has the operator add or find each computer, and
		/// stores the returned ids in the cache, overwriting any entry for the same name.
		/// </summary>
		internal void WriteComputerNames(ICollection<string> computerNameList)
		{
			// Disposing the holder drops the temporary table once the operation ends, even if it
			// fails.
			using (ComputerNamesTableHolder table = new ComputerNamesTableHolder(computerNameList, this))
			{
				this.bulkOperationMethod(delegate
				{
					string tempTableName = table.CreateTable();

					foreach (KeyValuePair<string, int> kvp in this.dataBaseOperator.AddObjectComputerReturnId2(tempTableName, this.indexes.SessionId))
					{
						this.computerIds[kvp.Key] = kvp.Value;
					}
				});
			}
		}

		/// <summary>
		/// Fill Privileges values in the table
		/// </summary>
		/// <param name="privilegesNameList">List of privileges</param>
		/// <param name="itemId">item id</param>
		public void FillPrivileges(ICollection<PrivilegeInfo> privilegesNameList, int itemId)
		{
			// Uploads the privileges into a temporary table and lets the operator copy them into
			// the Privileges table for itemId. An empty collection throws when the holder reads
			// the first mask.
			using (PrivilegesTableHolder table = new PrivilegesTableHolder(privilegesNameList, this))
			{
				this.bulkOperationMethod(delegate
				{
					string tempTableName = table.CreateTable();
					this.dataBaseOperator.AddPrivileges(tempTableName, this.indexes.SessionId, itemId, this.tableName);
				});
			}
		}

		/// <summary>
		/// Queues a membership link between a member and a group.
		/// </summary>
		/// <param name="memberId">The trustee's id</param>
		/// <param name="groupId">The group's id</param>
		public void WriteEffectiveMembership(Guid memberId, Guid groupId)
		{
			SubjectMembershipInfo membershipInfo = new SubjectMembershipInfo
			{
				member = memberId,
				group = groupId
			};

			this.subjectMembershipList.Add(membershipInfo);
			this.CheckBulker();
		}

		/// <summary>
		/// Creates nested sets for confrep
		/// </summary>
		/// <param name="itemId">The item id</param>
		/// <param name="treeId">The tree id =objectId of security container (SITs only)</param>
		/// <param name="objectId">The id of current object</param>
		/// <param name="leftIndex">Left index</param>
		/// <param name="rightIndex">Right index</param>
		/// <param name="level">The level in tree (start with 0)</param>
		public void WriteNestedSets(int itemId, int treeId, int objectId, int leftIndex, int rightIndex, int level)
		{
			NestedSetsInfo nestedSetsInfo = new NestedSetsInfo
			{
				itemId = itemId,
				objectId = objectId,
				treeId = treeId,
				leftIndex = leftIndex,
				rightIndex = rightIndex,
				level = level
			};

			// The entry waits until nestedSetsList reaches its limit in CheckBulker or until Flush
			// runs.
			this.nestedSetsList.Add(nestedSetsInfo);
			this.CheckBulker();
		}
		#endregion

		/// <summary>
		/// Checks every queue after each add and sends those over their limits. WriteAcl2 and the
		/// membership, nested-set, risk and SQL permission sends call WriteObjects first, so rows
		/// that reference object ids arrive after those objects. The nested-set queue is compared
		/// with ConfSubjectMembershipBulkCount.
		/// </summary>
		private void CheckBulker()
		{
			// Objects go out when either the count or the total size reaches its limit; with a
			// count limit of 1000, the 1000th queued object triggers the send.
			if (this.objectList.Count >= this.bulkLimits.ConfObjectsBulkCount ||
				this.bulkSize >= this.bulkLimits.ConfObjectsMaxBulkSize)
			{
				this.WriteObjects();
			}
			if (this.acesCount >= this.bulkLimits.SubjectOnOjbectBulkCount)
			{
				this.WriteAcl();
			}
			if (this.securityList.Count >= this.bulkLimits.ConfSecurityObjectsBulkCount)
			{
				this.WriteAcl2();
			}
			if (this.subjectMembershipList.Count >= this.bulkLimits.ConfSubjectMembershipBulkCount)
			{
				this.WriteSubjectMemberschip();
			}
			if (this.nestedSetsList.Count >= this.bulkLimits.ConfSubjectMembershipBulkCount)
			{
				this.WriteObjectsNestedSets();
			}
			if (this.raList.Count >= this.bulkLimits.ConfObjectsRisksBulkCount)
			{
				this.WriteRiskAssesmentData();
			}
			if (this.sqlPermissionList.Count >= this.bulkLimits.SqlPermissionsBulkCount)
			{
				this.WriteSqlPermissions();
			}
		}

		/// <summary>
		/// Sends queued objects with the live counters, then empties the queue and resets the size
		/// total; an exception from the send leaves both untouched.
		/// </summary>
		private void WriteObjects()
		{
			this.WriteObjectsImplementation(this.objectList, this.indexes);
			this.objectList.Clear();
			this.bulkSize = 0;
		}

		/// <summary>
		/// Sends only ACLs and their entries, with no object links, and restarts the entry count at
		/// zero.
		/// </summary>
		private void WriteAcl()
		{
			this.WriteSecurityImplementation(this.aclList, new SecurityObjectInfo[0], this.indexes);
			this.aclList.Clear();
			this.acesCount = 0;
		}

		/// <summary>
		/// Objects are sent first so the links in securityList refer to objects already written;
		/// ACLs and links then go out in one call.
		/// </summary>
		private void WriteAcl2()
		{
			WriteObjects();
			this.WriteSecurityImplementation(this.aclList, this.securityList, this.indexes);
			this.aclList.Clear();
			this.acesCount = 0;
			this.securityList.Clear();
		}

		private void WriteSubjectMemberschip()
		{
			WriteObjects();
			this.WriteSubjectMemberschip(this.subjectMembershipList, this.indexes);
			this.subjectMembershipList.Clear();
		}

		private void WriteObjectsNestedSets()
		{
			WriteObjects();
			this.WriteObjectsNestedSets(this.nestedSetsList, this.indexes);
			this.nestedSetsList.Clear();
		}

		private void WriteRiskAssesmentData()
		{
			WriteObjects();
			this.WriteRiskAssesmentData(this.raList, this.indexes);
			this.raList.Clear();
		}

		private void WriteSqlPermissions()
		{
			WriteObjects();
			this.WriteSqlPermissions(this.sqlPermissionList, this.indexes);
			this.sqlPermissionList.Clear();
		}

		/// <summary>
		/// Writes all pending data to the database.
		/// </summary>
		public void Flush()
		{
			// Sends everything in a fixed order: objects, memberships, nested sets, risk links,
			// security, then SQL permissions. Each writer needs an open session, and all except
			// the nested-set writer send even when their queue is empty.
			WriteObjects();
			this.WriteSubjectMemberschip(this.subjectMembershipList, this.indexes);
			this.subjectMembershipList.Clear();

			this.WriteObjectsNestedSets(this.nestedSetsList, this.indexes);
			this.nestedSetsList.Clear();

			this.WriteRiskAssesmentData(this.raList, this.indexes);
			this.raList.Clear();

			this.WriteSecurityImplementation(this.aclList, this.securityList, this.indexes);
			this.aclList.Clear();
			this.acesCount = 0;
			this.securityList.Clear();

			this.WriteSqlPermissions(this.sqlPermissionList, this.indexes);
			this.sqlPermissionList.Clear();
		}

		public int ObjectCount
		{
			// Counts objects written since the zero-session snapshot: if the database held ids up
			// to 100 at the snapshot and five objects were added, 105 - 100 = 5. Without a
			// snapshot its ObjectId is -1, so three objects after InitializeSession give 2 - (-1)
			// = 3.
			get { return this.indexes.ObjectId - this.zeroSessionIndexes.ObjectId; }
		}

		/// <summary>
		/// A failure to drop a temporary table is logged, not thrown, so it does not hide the
		/// result of the operation that used the table.
		/// </summary>
		private void DeleteBulkLookupTable(string tableName)
		{
			try
			{
				this.bulkOperationMethod(delegate
				{
					this.dataBaseOperator.DropTempTable(tableName);
				});
			}
			catch (Exception ex)
			{
				this.traceLogger.TraceError("Failed to drop temporary table:", ex);
			}
		}

		/// <summary>
		/// Sends all tables in one call, then adds each table's row count to the running total
		/// under the matching name; the two arrays must have the same length and order.
		/// </summary>
		private void SendRow(DataTable[] tables, string[] tableNames)
		{
			this.bulkCopyManager.WriteToDatabase(this.domain, tables, tableNames, this.cancellationToken);

			for (int i = 0; i < tables.Length; i++)
			{
				string name = tableNames[i];
				long rows = tables[i].Rows.Count;

				if (!this.writerRowsInTable.ContainsKey(name))
				{
					this.writerRowsInTable[name] = rows;
				}
				else
				{
					this.writerRowsInTable[name] += rows;
				}
			}
		}

		#region Actions

		/// <summary>
		/// Deletes every session item whose name is not in actualItems, compared
		/// case-insensitively, and returns the deleted names.
		/// </summary>
		public ICollection<string> DeleteOldItems(ICollection<string> actualItems)
		{
			this.CheckSessionId();

			List<string> deletedItems = new List<string>();

			this.bulkOperationMethod(delegate
			{
				IDictionary<int, string> sessionItems = this.dataBaseOperator.GetSessionItems(this.indexes.SessionId);

				foreach (KeyValuePair<int, string> kvp in sessionItems.Where(item => !actualItems.Contains(item.Value, StringComparer.OrdinalIgnoreCase)))
				{
					this.dataBaseOperator.DeleteItemName(this.indexes.SessionId, kvp.Key, this.aclForeignKeyInfo);
					deletedItems.Add(kvp.Value);
				}
			});

			return deletedItems;
		}

		public void SwitchObjectsHiddenState(string itemName, string computerName)
		{
			this.CheckSessionId();
			this.bulkOperationMethod(delegate
			{
				this.dataBaseOperator.SwitchHiddenConfObjects(this.indexes.SessionId, this.GetItemId(itemName), computerName);
			});
		}

		public void SwitchObjectsHiddenState(string itemName, ICollection<string> computerNameList)
		{
			this.CheckSessionId();
			// Resolving the names first registers unknown computers in the database, so every name
			// has an id for the temporary table.
			ICollection<int> computerIds = computerNameList.ToList().ConvertAll(p => this.GetObjectComputerId(p, itemName));
			using (ComputerIdsTableHolder table = new ComputerIdsTableHolder(computerIds, this))
			{
				this.bulkOperationMethod(delegate
				{
					string tempTableName = table.CreateTable();
					this.dataBaseOperator.SwitchHiddenConfObjects2(this.indexes.SessionId, this.GetItemId(itemName), tempTableName);
				});
			}
		}

		public void CleanupAnchors(string anchorObjectGuid)
		{
			this.CheckSessionId();
			this.bulkOperationMethod(delegate
			{
				this.dataBaseOperator.CleanupAnchors(this.indexes.SessionId, anchorObjectGuid);
			});
		}

		public void CleanupWellknownAnchors()
		{
			// Uses the same fixed GUID string that WriteAclAnchor gives anchor objects.
			this.CleanupAnchors("00000000-0000-0000-0000-000000000000");
		}

		/// <summary>
		/// Deletes conf objects of item <paramref name="itemName"/> selected by the computers in <paramref name="computerNameList"/>;
		/// <paramref name="exclude"/> defines whether the listed computers are excluded or included.
		/// </summary>
		private void DeleteObjects(string itemName, bool exclude, ICollection<string> computerNameList, bool wasHidden)
		{
			this.CheckSessionId();

			string tableName = null;

			ICollection<int> computerIds = computerNameList.ToList().ConvertAll(p => this.GetObjectComputerId(p, itemName));
			using (ComputerIdsTableHolder table = new ComputerIdsTableHolder(computerIds, this))
			{
				this.bulkOperationMethod(delegate
				{
					tableName = table.CreateTable();

					// The hidden flag picks which operator call runs; exclude is passed through
					// and decides whether the listed computers are the ones deleted or the ones
					// kept.
					if (wasHidden)
					{
						this.dataBaseOperator.DeleteHiddenConfObjects(this.indexes.SessionId, this.GetItemId(itemName), exclude, tableName, this.aclForeignKeyInfo);
					}
					else
					{
						this.dataBaseOperator.DeleteConfObjects(this.indexes.SessionId, this.GetItemId(itemName), exclude, tableName, this.aclForeignKeyInfo);
					}
				});
			}
		}

		/// <summary>
		/// Finishes parent ids of objects of item <paramref name="itemName"/> that belong to computers in <paramref name="computerNameList"/>.
		/// </summary>
		public void FinishParentId(string itemName, ICollection<string> computerNameList, bool hidden)
		{
			this.CheckSessionId();

			string tableName = null;

			ICollection<int> computerIds = computerNameList.ToList().ConvertAll(p => this.GetObjectComputerId(p, itemName));
			using (ComputerIdsTableHolder table = new ComputerIdsTableHolder(computerIds, this))
			{
				this.bulkOperationMethod(delegate
				{
					tableName = table.CreateTable();

					this.dataBaseOperator.FinishParentIdObjectsWithComputerId(this.indexes.SessionId, this.GetItemId(itemName), hidden, tableName);
				});
			}
		}

		public void DeleteObjects(string itemName, bool exclude, ICollection<string> computerNameList)
		{
			this.DeleteObjects(itemName, exclude, computerNameList, false);
		}

		public void DeleteHiddenObjects(string itemName, bool exclude, ICollection<string> computerNameList)
		{
			this.DeleteObjects(itemName, exclude, computerNameList, true);
		}

		#endregion

		public int WriteAclAnchor(string itemName, string computerName)
		{
			// Builds a hidden object of type "wellknown" for the item and computer, with no
			// property values, and queues it with the next counter id.
			ConfRepComputerObject2 anchorObject = new ConfRepComputerObject2
			{
				ComputerName = computerName,
				Hidden = true,
				Item = new ConfRepItem(itemName),
				ObjectGUID = "00000000-0000-0000-0000-000000000000",
				ObjectType = "wellknown"
			};

			return this.Write(new ConfRepObjectValue2(anchorObject, new IConfRepObjectPropertyValue[0]));
		}

		public void SwitchComputerId(string itemName, bool hidden, string computerName1, string computerName2)
		{
			this.CheckSessionId();

			this.bulkOperationMethod(delegate
			{	
				int itemId = this.GetItemId(itemName);

				// Both names are resolved through the operator directly, not through the
				// computerIds cache, so the cache is not updated here.
				int computerId1 = this.dataBaseOperator.AddObjectComputerReturnId(computerName1, this.indexes.SessionId);
				int computerId2 = this.dataBaseOperator.AddObjectComputerReturnId(computerName2, this.indexes.SessionId);

				this.dataBaseOperator.SwitchComputerId(this.indexes.SessionId, itemId, hidden, computerId1, computerId2);
			});
		}

		public void CleanUpComputers()
		{
			// Emptying the cache makes later lookups ask the database again for each computer.
			this.computerIds.Clear();

			this.dataBaseOperator.CleanUpComputers(this.indexes.SessionId);
		}

		#region Private Functions

		private void CheckSessionId()
		{
			// -1 is the counters' unset value, which InitializeSession and the other initializers
			// replace.
			if (this.indexes.SessionId == -1)
			{
				throw new InvalidOperationException(Resources.SessionNotInitialized);
			}
		}

		#region IDisposable Members

		/// <summary>
		/// Releases all resources used by this class.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases the unmanaged resources and optionally releases managed resources.
		/// </summary>
		/// <param name="disposing">
		/// <see langword="true"/> to release both managed and unmanaged resources;
		/// <see langword="false"/> to release only unmanaged resources.
		/// </param>
		protected virtual void Dispose(bool disposing)
		{
			// Only an explicit Dispose closes the connection; the wait-handle registration is
			// released either way.
			if (disposing)
			{
				this.DisposeOperator();
			}

			if (this.cancellationRegisteredWaitHandle != null)
			{
				this.cancellationRegisteredWaitHandle.Unregister(null);
			}
		}

		#endregion
		#endregion

		#region Build Nested Sets
		/// <summary>
		/// Builds nested sets of all objects of the current session.
		/// </summary>
		public void BuildNestedSets()
		{
			this.CheckSessionId();
			this.bulkOperationMethod(this.PerformBuilNestedSets);
		}

		private void PerformBuilNestedSets()
		{
			this.dataBaseOperator.BuildNestedSets(this.indexes.SessionId);
		}

		#endregion

		#region Session Initialization

		/// <summary>
		/// Reads the zero session id and the highest object and property-value ids from the
		/// database, so new ids continue after them.
		/// </summary>
		private void PerformInitializeFromDB()
		{
			this.indexes.SetSessionId(this.dataBaseOperator.GetZeroSessionId(this.dbName, this.zeroSessionSiteId, this.instanceUniqueId));
			this.indexes.SetObjectId(this.dataBaseOperator.GetObjectsMaxIds(this.indexes.SessionId));
			this.indexes.SetPropertyValueId(this.dataBaseOperator.GetPropertyValuesMaxIds(this.indexes.SessionId));
		}

		/// <summary>
		/// Deletes all hidden conf objects in current session.
		/// </summary>
		public void DeleteHiddenObjects()
		{
			this.CheckSessionId();
			this.bulkOperationMethod(this.PerformIdsDelete);
		}

		private void PerformIdsDelete()
		{
			this.dataBaseOperator.DeleteHiddenConfObjects(this.indexes.SessionId);
		}

		/// <summary>
		/// Cleans up the ACL tables of current session.
		/// </summary>
		public void CleanupAclTables()
		{
			this.CheckSessionId();
			this.bulkOperationMethod(this.PerformAclTableClean);
		}

        private void PerformAclTableClean()
        {
            this.dataBaseOperator.CleanupAclTables(this.indexes.SessionId);
        }


        #endregion
        #region Incremental Updates

        /// <summary>
		/// Initializes a new session for writing.
		/// </summary>
		/// <param name="sessionTime">
		/// <para>Type: <see cref="DateTime"/></para>
		/// <para>Datetime of session uploading.</para>
		/// </param>
		/// <returns>
		/// <para>Type: <see cref="IConfRepSession"/></para>
		/// <para>New initialized session.</para>
		/// </returns>
		public IConfRepSession InitializeSession(DateTime sessionTime, bool isZeroSession)
		{
			// Session Initialization
			this.indexes.SetObjectId(-1);
			this.indexes.SetPropertyValueId(-1);

			// Both counters were reset to -1 just before, so the first object and property value
			// of the new session get id 0; the operator returns the new session id, and -1 means
			// creation failed.
			this.bulkOperationMethod(delegate
			{
				this.indexes.SetSessionId(this.dataBaseOperator.AddSessionReturnId(
											new ConfRepSession
											{
												SessionDate = sessionTime,
												ZeroSession = isZeroSession
											}, this.dbName, this.zeroSessionSiteId, this.instanceUniqueId));
			});


			if (this.indexes.SessionId == -1)
			{
				throw new ArgumentOutOfRangeException("sessionTime", Resources.TheDatabaseSessionInitializationFailed);
			}

			return new ConfRepSession
			{
				SessionId = this.indexes.SessionId,
				SessionDate = sessionTime,
				ZeroSession = isZeroSession
			};
		}

		/// <summary>
		/// Remote Upload. 
		/// Initializes session of next zero session, downloaded from SQL. Used in client/server update to keep importing state from time to another.
		/// </summary>
		public IConfRepSession InitializeZeroSessionIncrementalUpdate(DateTime updateDateTime)
		{
			// Loads the existing zero session and its highest ids, then takes a snapshot so
			// ObjectCount counts only objects added from here. When a session is found,
			// CheckSessionIdConstraints throws if the loaded ids have reached limitIds32.
			this.bulkOperationMethod(this.PerformInitializeFromDB);

			this.zeroSessionIndexes = (Indexes)this.indexes.Clone();

			if (this.indexes.SessionId == -1)
			{
				// No zero session exists yet, so a new one is created, and InitializeSession
				// resets both counters to -1.
				return this.InitializeSession(updateDateTime, true);
			}

			// check session id constraints 
			this.CheckSessionIdConstraints();

			return new ConfRepSession
			{
				SessionId = this.indexes.SessionId,
				SessionDate = updateDateTime,
				ZeroSession = true
			};
		}

		/// <summary>
		/// Initializes next zero session, downloaded from SQL. Used in client/server update to keep importing state from time to another.
		/// </summary>
		public IConfRepSession InitializeZeroSessionIncrementalReupload()
		{
			// Session Initialization
			this.indexes.SetObjectId(-1);
			// Unlike the update variant, ids restart at -1 instead of continuing from the database
			// maximums, and the returned session has no date.
			this.indexes.SetPropertyValueId(-1);

			this.bulkOperationMethod(() => this.indexes.SetSessionId(this.dataBaseOperator.GetZeroSessionId(this.dbName, this.zeroSessionSiteId, this.instanceUniqueId)));

			if (this.indexes.SessionId == -1)
			{
				throw new ArgumentOutOfRangeException("sessionTime", Resources.TheDatabaseSessionInitializationFailed);
			}

			return new ConfRepSession
			{
				SessionId = this.indexes.SessionId,
				ZeroSession = true
			};
		}



		/// <summary>
		/// Update a DateTime of existing session in database.
		/// </summary>
		/// <param name="sessionDateTime">
		/// <para>Type: <see cref="DateTime"/></para>
		/// New session DateTime.
		/// </param>
		public void UpdateSessionDateTime(DateTime sessionDateTime)
		{
			this.CheckSessionId();
			// Changes only the stored date of the open session.
			this.bulkOperationMethod(() => this.dataBaseOperator.UpdateSessionDateTime(this.indexes.SessionId, sessionDateTime));
		}

		#endregion

		#region Fill... methods

		/// <summary>
		/// Builds an empty, case-sensitive DataTable with invariant culture and the column names
		/// and types of the given destination table.
		/// </summary>
		private static DataTable CreateTable(eTables table)
		{
			switch (table)
			{
				#region Session

				case eTables.ConfObjects:
					return new DataTable("confRepObjects")
					{
						CaseSensitive = true,
						Locale = CultureInfo.InvariantCulture,
						Columns =
							{
								{ "confRepObjectID", typeof(Int32) },
								{ "sessionID", typeof(Int32) },
								{ "confRepObjectTypeID", typeof(Int32) },
								{ "objectGUID", typeof(string) },
								{ "objectName", typeof(string) },
								{ "objectPath", typeof(string) },
								{ "objectSid", typeof(string) },
								{ "objectComputerId", typeof(int) },
								{ "parentConfRepObjectID", typeof(Int32) },
								{ "isHidden", typeof(int) },
								{ "actualParentObjectID", typeof(int) },
								{ "itemId", typeof(int) },
								{ "isHiddenFlag", typeof(int) }
							},
					};

				case eTables.ConfPropertyValues:
					return new DataTable("confRepPropertyValues")
					{
						CaseSensitive = true,
						Locale = CultureInfo.InvariantCulture,
						Columns =
							{
								{ "confRepPropertyPropValueID", typeof(Int32) },
								{ "confRepPropertyID", typeof(Int32) },
								{ "confRepObjectID", typeof(Int32) },
								{ "sessionID", typeof(Int32) },
								{ "propertyValue", typeof(string) },
								{ "isArray", typeof(int) },
							}
					};

				case eTables.ConfSecurityACL:
					return new DataTable("confSecurityACL")
					{
						CaseSensitive = true,
						Locale = CultureInfo.InvariantCulture,
						Columns =
							{
								{ "aclID", typeof(Guid) },
								{ "sessionID", typeof(Int32) },
								{ "xmlWhoCreated", typeof(Int32) },
								{ "originalDataString", typeof(string) },
							}
					};

				case eTables.ConfSecurityObjects:
					return new DataTable("confSecurityObjects")
					{
						CaseSensitive = true,
						Locale = CultureInfo.InvariantCulture,
						Columns =
							{
								{ "confRepObjectID", typeof(Int32) },
								{ "aclID", typeof(Guid) },
								{ "sessionID", typeof(Int32) },
								{ "isInherited", typeof(Boolean) },
							}
					};

				case eTables.SubjectOnObjectPermissions:
					return new DataTable("subjectOnObjectPermissions")
					{
						CaseSensitive = true,
						Locale = CultureInfo.InvariantCulture,
						Columns =
							{
								{ "TrusteeId", typeof(Guid) },
								{ "OwnerId", typeof(Guid) },
								{ "aclID", typeof(Guid) },
								{ "sessionID", typeof(Int32) },
								{ "ObjectID", typeof(Int32) },
								{ "OwnerLevel", typeof(Int32) },
							}
					};

				case eTables.ConfSubjectMembership:
					return new DataTable("confSubjectMembership")
					{
						CaseSensitive = true,
						Locale = CultureInfo.InvariantCulture,
						Columns =
							{
								{ "subjHelpMemID", typeof(Int32) },
								{ "trusteeId", typeof(Guid) },
								{ "subjectsID", typeof(Guid) },
								{ "sessionID", typeof(Int32) }
							}
					};

				case eTables.ConfObjectsRisks:
					return new DataTable("confObjectsRisks")
					{
						CaseSensitive = true,
						Locale = CultureInfo.InvariantCulture,
						Columns =
							{
								{ "sessionID", typeof(Int32) },
								{ "confRepObjectID", typeof(Int32) },
								{ "activityRiskTypeID", typeof(Int32) }
							}
					};

				case eTables.SQLPermissions:
					DataTable sqlPermissions = new DataTable("SQLPermissions");
					sqlPermissions.CaseSensitive = true;
					sqlPermissions.Locale = CultureInfo.InvariantCulture;
					sqlPermissions.Columns.Add("sessionID", typeof(Int32));
					sqlPermissions.Columns.Add("confRepObjectID", typeof(Int32));
					sqlPermissions.Columns.Add("aceID", typeof(Int32));

					// The nine permission columns default to 0, so FillSqlPermissions sets only
					// those its masks cover.
					foreach (string temp in new[] { "Select", "Insert", "Update", "Delete", "Execute", "Reference", "View_definition", "Control", "Alter_any_database" })
					{
						sqlPermissions.Columns.Add(new DataColumn(temp, typeof(Int32)) { DefaultValue = 0 });
					}

					return sqlPermissions;

				case eTables.ConfObjectNestedSets:
					return new DataTable("confObjectNestedSets")
					{
						CaseSensitive = true,
						Locale = CultureInfo.InvariantCulture,
						Columns =
							{
								{ "confObjectNestedSetsID", typeof(Int32) },
								{ "sessionID", typeof(Int32) },
								{ "itemID", typeof(Int32) },
								{ "treeID", typeof(Int32) },
								{ "objID", typeof(Int32) },
								{ "leftIndex", typeof(Int32) },
								{ "rightIndex", typeof(Int32) },
								{ "levelID", typeof(Int32) }
							}
					};

					#endregion
			}

			// Reached only for an eTables value without a case above.
			throw new ArgumentOutOfRangeException("table", table, null);
		}

		/// <summary>
		/// The temporary variant has no name and no sessionID or itemID columns, which matches what
		/// PrivilegesTableHolder fills; the named variant targets the Privileges table.
		/// </summary>
		private DataTable CreatePrivilegeTable(bool temporaryTable)
		{
			DataTable privileges = temporaryTable ? new DataTable() : new DataTable(this.tableName);

			privileges.CaseSensitive = true;
			privileges.Locale = CultureInfo.InvariantCulture;

			privileges.Columns.Add("PrivilegesID", typeof(Int32));
			if (!temporaryTable)
			{
				privileges.Columns.Add("sessionID", typeof(Int32));
				privileges.Columns.Add("itemID", typeof(Int32));
			}

			privileges.Columns.Add("roleType", typeof(Int32));
			privileges.Columns.Add("Name", typeof(string));

			string[] privilegesColumnNames = new string[this.privilegesMaskLength];
			// Aggregate serves as an indexed loop whose running value is the index, so with the
			// default length of 24 the array holds Privileges0 through Privileges23.
			privilegesColumnNames.Aggregate(0, (i, s) =>
				{
					privilegesColumnNames[i] = string.Format("Privileges{0}", i);
					return ++i;
				});

			foreach (string temp in privilegesColumnNames)
			{
				privileges.Columns.Add(new DataColumn(temp, typeof(Int32)) { DefaultValue = 0 });
			}

			return privileges;
		}

		private DataTable CreateComputerNamesTable()
		{
			DataTable table = new DataTable() { CaseSensitive = true, Locale = CultureInfo.InvariantCulture };

			var name = table.Columns.Add("objectComputerName", typeof(string));

			return table;
		}

		private DataTable CreateComputerIdsTable()
		{
			DataTable table = new DataTable() { CaseSensitive = true, Locale = CultureInfo.InvariantCulture };

			var name = table.Columns.Add("objectComputerId", typeof(Int32));

			return table;
		}

		/// <summary>
		/// Sends one Privileges row per role and returns the first privilege id used and the number
		/// of rows added. An empty list returns (0, 0) before the session check.
		/// </summary>
		public (int, int) FillRoles(List<PrivilegeInfo> roleList, int itemId)
		{
			int lastBitsCount;
			if (roleList.Count == 0)
			{
				return (0, 0);
			}
			this.CheckSessionId();

			DataRow row;
			DataTable roles = this.CreatePrivilegeTable(false);

			int[] privileges;
			int itemIndex;
			bool isAll;
			int privilege;

			long tableRowsBefore;
			this.TableRows.TryGetValue(roles.TableName, out tableRowsBefore);

			// Mask.Length is treated as a bit count packed 32 per int: a length of 40 gives one
			// full int plus one int for the remaining 8 bits, so 2 ints. The first role's length
			// sizes the buffer for all roles.
			int capacity32 = roleList.First().Mask.Length / 32;
			int capacityRemainder = roleList.First().Mask.Length % 32;
			lastBitsCount = capacityRemainder;
			int capacity;
			if (lastBitsCount > 0)
			{
				capacity = 1;
			}
			else
			{
				capacity = 0;
			}

			privileges = new int[capacity32 + capacity];
			// A mask needing more ints than there are Privileges columns cannot be stored.
			if (privileges.Length > this.privilegesMaskLength)
			{
				throw new Exception(string.Format("Mask length is {0} however {1} allowed", privileges.Length, this.privilegesMaskLength));
			}

			// Ids continue after the highest existing one for this session and item; privilege is
			// incremented too, so the method returns the first new id.
			privilege = this.dataBaseOperator.GetPrivilegesMaxId(this.indexes.SessionId, itemId, roles.TableName);
			int i = ++privilege;

			foreach (var role in roleList)
			{
				row = roles.NewRow();

				row["PrivilegesID"] = i++;
				row["sessionID"] = this.indexes.SessionId;
				row["itemID"] = itemId;
				row["roleType"] = role.PrivilegeType;
				row["Name"] = role.Name;
				// The buffer is reused for every role, and CopyTo overwrites it from index 0.
				role.Mask.CopyTo(privileges, 0);
				isAll = true;

				for (itemIndex = 0; itemIndex < privileges.Length; itemIndex++)
				{
					row[string.Format("Privileges{0}", itemIndex)] = privileges[itemIndex];
					// A role has every right when each full int is -1 (all 32 bits set) and the
					// last partial int has only its low bits set; with 8 leftover bits that is (1
					// << 8) - 1 = 255. With no partial int, every int must be -1.
					isAll &= privileges[itemIndex] ==
							 (itemIndex < privileges.Length - 1 || lastBitsCount == 0 ? -1 : (1 << lastBitsCount) - 1);
				}

				if (isAll)
				{
					// Roles with every right are marked by -1 in the last Privileges column.
					row[string.Format("Privileges{0}", this.privilegesMaskLength - 1)] = -1;
				}

				roles.Rows.Add(row);
			}

			this.SendRow(new[] { roles }, new[] { roles.TableName });

			long newRoles;

			// The difference between the counts before and after SendRow is the number of rows
			// just sent.
			this.TableRows.TryGetValue(roles.TableName, out newRoles);

			return (privilege, (int)(newRoles - tableRowsBefore));
		}

		private static void FillConfSubjectMembership(DataTable table, Guid member, Guid group, int sessionId)
		{
			DataRow row = table.NewRow();

			row["trusteeId"] = member;
			row["subjectsID"] = group;
			row["sessionID"] = sessionId;

			table.Rows.Add(row);
		}

		private static void FillConfObjectsNestedSets(DataTable table, int itemId, int treeId, int objectId, int leftIndex, int rightIndex, int level, int sessionId)
		{
			DataRow row = table.NewRow();

			row["sessionID"] = sessionId;
			row["itemID"] = itemId;
			row["treeID"] = treeId;
			row["objID"] = objectId;
			row["leftIndex"] = leftIndex;
			row["rightIndex"] = rightIndex;
			row["levelID"] = level;

			table.Rows.Add(row);
		}

		private void FillConfObjects(DataTable confObjects, IConfRepObject2 icro, int id, int parentId, bool isParentImported, int sessionId)
		{
			DataRow row = confObjects.NewRow();

			row["confRepObjectID"] = id;

			// A parent of -1 leaves both parent columns null; otherwise isParentImported decides
			// whether the id goes to parentConfRepObjectID or to actualParentObjectID.
			if (parentId != -1)
			{
				if (isParentImported)
				{
					row["parentConfRepObjectID"] = parentId;
				}
				else
				{
					row["actualParentObjectID"] = parentId;
				}
			}

			row["sessionID"] = sessionId;
			row["objectGUID"] = icro.ObjectGUID;
			row["objectName"] = icro.ObjectName;
			row["objectPath"] = icro.ObjectPath;
			row["confRepObjectTypeID"] = this.GetObjectTypeId(icro.ObjectType);
			row["objectSid"] = icro.ObjectSid;

			// Only computer objects carry a computer name, so only they get an objectComputerId.
			IConfRepComputerObject ironComputerWithComputerName = icro as IConfRepComputerObject;
			if (ironComputerWithComputerName != null)
			{
				row["objectComputerId"] = this.GetObjectComputerId(ironComputerWithComputerName.ComputerName, icro.Item.Name);
			}

			row["itemId"] = this.GetItemId(icro.Item.Name);

			row["isHiddenFlag"] = icro.Hidden;

			confObjects.Rows.Add(row);
		}

		private void FillConfPropertyValues(DataTable confPropertyValues, IConfRepObjectPropertyValue ropv, int propertyId, int id, int sessionId)
		{
			int confRepPropertyId = this.GetObjectPropertyId(ropv.ObjectProperty);

			DataRow row = confPropertyValues.NewRow();

			row["confRepPropertyPropValueID"] = propertyId;
			row["confRepPropertyId"] = confRepPropertyId;
			row["confRepObjectId"] = id;
			row["sessionID"] = sessionId;
			row["propertyValue"] = ropv.Value;
			// isArray is 0 for single-valued properties and 1 otherwise.
			row["isArray"] = ropv.ObjectProperty.IsSingleValued ? 0 : 1;

			confPropertyValues.Rows.Add(row);
		}

		private static void FillConfSecurityACL(DataTable confSecurityACL, Guid aclId, int sessionId, int xmlWhoCreated, string originalDataString)
		{
			DataRow row = confSecurityACL.NewRow();

			row["aclID"] = aclId;
			row["sessionID"] = sessionId;
			row["xmlWhoCreated"] = xmlWhoCreated;
			row["originalDataString"] = originalDataString;

			confSecurityACL.Rows.Add(row);
		}

		private void FillConfSubjectOnObjectPermissions(DataTable subjectOnObjectPermissions, Guid aclGuid, int sessionId, IConfRepSecurityEntry securityEntry)
		{
			DataRow row = subjectOnObjectPermissions.NewRow();

			// Each security entry becomes one row holding its trustee, owner, permission object
			// and owner level.
			row["TrusteeId"] = securityEntry.SubjectId;
			row["OwnerId"] = securityEntry.OwnerObjectId;
			row["aclID"] = aclGuid;
			row["sessionID"] = sessionId;
			row["ObjectID"] = securityEntry.PermissionObjectId;
			row["OwnerLevel"] = securityEntry.OwnerLevel;

			subjectOnObjectPermissions.Rows.Add(row);
		}

		private static void FillConfObjectSecurity(DataTable confSecurityObjects, int id, Guid aclId, int sessionId, bool inherited)
		{
			DataRow row = confSecurityObjects.NewRow();

			row["confRepObjectId"] = id;
			row["aclID"] = aclId;
			row["sessionID"] = sessionId;
			row["isInherited"] = inherited;

			confSecurityObjects.Rows.Add(row);
		}

		private static void FillConfObjectsRisks(DataTable confObjectsRisks, int objectId, int raReportId, int sessionId)
		{
			DataRow row = confObjectsRisks.NewRow();

			row["confRepObjectID"] = objectId;
			row["activityRiskTypeID"] = raReportId;
			row["sessionID"] = sessionId;

			confObjectsRisks.Rows.Add(row);
		}

		/// <summary>
		/// Each mask fills three columns: grantMask sets Select, Insert and Update;
		/// grantWithGrantMask sets Delete, Execute and Reference; denyMask sets View_definition,
		/// Control and Alter_any_database. row and row1 refer to the same row as dr.
		/// </summary>
		private static void FillSqlPermissions(DataTable sqlPermissions, SqlPermissionInfo sqlInfo, int sessionId)
		{
			DataRow dr = sqlPermissions.NewRow();
			dr["sessionID"] = sessionId;
			dr["confRepObjectID"] = sqlInfo.grantorObjectId;
			dr["aceID"] = sqlInfo.aceId;

			DataRow row = dr;
			string[] names = { "Select", "Insert", "Update" };
			int[] privileges = sqlInfo.grantMask;
			FillColumnValues(row, names, privileges);

			DataRow row1 = dr;
			names = new[] { "Delete", "Execute", "Reference" };
			privileges = sqlInfo.grantWithGrantMask;
			FillColumnValues(row1, names, privileges);

			FillColumnValues(dr, new[] { "View_definition", "Control", "Alter_any_database" }, sqlInfo.denyMask);
			sqlPermissions.Rows.Add(dr);
		}

		private static void FillColumnValues(DataRow row, string[] names, int[] privileges)
		{
			// Copies values in order until either the names or the array run out; a two-value
			// array sets only the first two columns.
			int index = 0;
			foreach (string colName in names)
			{
				if (index >= privileges.Length)
				{
					break;
				}
				row[colName] = privileges[index];
				index++;
			}
		}

		#endregion

		#region Identification
		private int GetObjectTypeId(string key)
		{
			// On a miss the operator adds or returns the type id and it is cached, so each type
			// name costs one database call per manager.
			if (!this.objectTypeIds.ContainsKey(key))
			{
				// spool database side new ones
				this.bulkOperationMethod(delegate
				{
					int id = this.dataBaseOperator.AddObjectTypeReturnId(key);
					this.objectTypeIds.Add(key, id);
				});
			}

			return this.objectTypeIds[key];
		}

		private int GetObjectPropertyId(IConfRepObjectProperty objectProperty)
		{
			int objectPropertyId;

			PropertyKey key2;

			// With an empty display name the key uses only the original name, so such properties
			// match on the original name alone.
			if (string.IsNullOrEmpty(objectProperty.ObjectPropertyName))
			{
				key2 = new PropertyKey(objectProperty.ObjectOriginalPropertyName);
			}
			else
			{
				key2 = new PropertyKey(objectProperty.ObjectOriginalPropertyName, objectProperty.ObjectPropertyName);
			}

			// On a miss the id is fetched from the operator inside the wrapper and cached under
			// the same key.
			if (!this.objectPropertyIds.TryGetValue(key2, out objectPropertyId))
			{
				this.bulkOperationMethod(delegate
				{
					objectPropertyId = this.dataBaseOperator.AddObjectPropertyReturnId(objectProperty.ObjectOriginalPropertyName, objectProperty.ObjectPropertyName);
					this.objectPropertyIds.Add(key2, objectPropertyId);
				});
			}

			return objectPropertyId;
		}

		private int GetObjectComputerId(string key, string item)
		{
			// Computer names compare case-insensitively, so names differing only in case share one
			// id.
			if (!this.computerIds.ContainsKey(key))
			{
				// spool database side new ones
				this.bulkOperationMethod(delegate
				{
					int id = this.dataBaseOperator.AddObjectComputerReturnId(key, this.indexes.SessionId);
					this.computerIds.Add(key, id);
				});
			}

			return this.computerIds[key];
		}


        /// <summary>
        /// Item names compare case-insensitively; on a miss the operator adds the item for the
        /// current session and its id is cached.
        /// </summary>
        public int GetItemId(string item)
        {
            if (!this.itemIds.ContainsKey(item))
            {
                this.bulkOperationMethod(delegate
                {
                    int id = this.dataBaseOperator.AddItem(item, this.indexes.SessionId);
                    this.itemIds.Add(item, id);
                });
            }

            return this.itemIds[item];
        }

		#endregion

		#region private classes

		/// <summary>
		/// Builds "z", then the instance GUID and a fresh GUID as 32 hex digits each, joined by an
		/// underscore; the fresh GUID keeps concurrent temporary tables apart.
		/// </summary>
		private string GenerateTableName()
		{
			Guid newGuidNoUnderscores = this.instanceUniqueId;
			Guid newGuid = Guid.NewGuid();
			string tableName = string.Format(CultureInfo.InvariantCulture, "z{0}_{1}", newGuidNoUnderscores.ToString("N"), newGuid.ToString("N"));
			return tableName;
		}

		private sealed partial class PropertyKey
		{
			private readonly string originalName;
			private readonly string name;

			public PropertyKey(string originalName, string name)
			{
				this.originalName = originalName;
				this.name = name;
			}

			public string OriginalName
			{
				get { return this.originalName; }
			}

			public string Name
			{
				get { return this.name; }
			}
		}

		private sealed class PropertyComparer : IEqualityComparer<PropertyKey>
		{
			/// <summary>
			/// Original names match case-insensitively by ordinal. Display names match only if both
			/// are null, or both are set and equal ignoring case under the current culture.
			/// </summary>
			public bool Equals(PropertyKey x, PropertyKey y)
			{
				if (!StringComparer.OrdinalIgnoreCase.Equals(x.OriginalName, y.OriginalName))
				{
					return false;
				}

				if (x.Name == null && y.Name == null)
				{
					return true;
				}

				return x.Name != null && y.Name != null && StringComparer.CurrentCultureIgnoreCase.Equals(x.Name, y.Name);
			}

			public int GetHashCode(PropertyKey obj)
			{
				// The hash combines the same parts that Equals compares, with the same comparers,
				// so equal keys hash equally.
				int hash = StringComparer.OrdinalIgnoreCase.GetHashCode(obj.OriginalName);
				if (obj.Name != null)
				{
					hash ^= StringComparer.CurrentCultureIgnoreCase.GetHashCode(obj.Name);
				}

				return hash;
			}
		}

		/// <summary>
		/// Base for holders that upload a list into a temporary table: CreateTable sends the rows
		/// and returns the table name, and Dispose drops the table if it was created.
		/// </summary>
		private abstract class TableHolder : IDisposable
		{
			protected BulkDataManager manager;
			private string tableName;
			protected DataTable table;
			protected bool tableCreated;
			private bool disposed;

			public TableHolder(BulkDataManager manager)
			{
				this.manager = manager;
			}

			public abstract string CreateTable();

			public string TableName
			{
				get { return this.tableName; }
				protected set { this.tableName = value; }
			}

			protected virtual void Dispose(bool disposing)
			{
				// A second Dispose does nothing.
				if (this.disposed)
				{
					return;
				}

				if (disposing && this.table != null)
				{
					this.table.Dispose();
				}

				// Errors from the drop are swallowed here, since DeleteBulkLookupTable already
				// logs them.
				try
				{
					if (this.tableCreated)
					{
						this.manager.DeleteBulkLookupTable(this.TableName);
					}
				}
				catch (Exception)
				{
				}

				this.disposed = true;
			}

			public void Dispose()
			{
				this.Dispose(true);
			}
		}

		private sealed class ComputerNamesTableHolder : TableHolder
		{
			private ICollection<string> computerNames;

			public ComputerNamesTableHolder(ICollection<string> computerNames, BulkDataManager manager)
				: base(manager)
			{
				// The list is copied when the holder is constructed.
				this.computerNames = new List<string>(computerNames);
			}

			public override string CreateTable()
			{
				this.manager.CheckSessionId();
				this.table = this.manager.CreateComputerNamesTable();

				foreach (string computerName in this.computerNames)
				{
					DataRow row = this.table.NewRow();
					row["objectComputerName"] = computerName;
					this.table.Rows.Add(row);
				}

				// The server table is created before the rows are sent, and tableCreated is set
				// right after, so Dispose drops it even if sending fails.
				this.TableName = this.manager.GenerateTableName();
				this.manager.dataBaseOperator.CreateTableComputerNames(this.TableName);
				this.tableCreated = true;
				this.table.TableName = this.TableName;
				this.manager.SendRow(new[] { this.table }, new[] { this.TableName });

				return this.TableName;
			}
		}

		private sealed class ComputerIdsTableHolder : TableHolder
		{
			private ICollection<int> computerIds;

			public ComputerIdsTableHolder(ICollection<int> computerIds, BulkDataManager manager)
				: base(manager)
			{
				this.computerIds = new List<int>(computerIds);
			}

			public override string CreateTable()
			{
				this.manager.CheckSessionId();
				this.table = this.manager.CreateComputerIdsTable();

				foreach (int computerId in this.computerIds)
				{
					DataRow row = this.table.NewRow();
					row["objectComputerId"] = computerId;
					this.table.Rows.Add(row);
				}

				this.TableName = this.manager.GenerateTableName();
				this.manager.dataBaseOperator.CreateTableComputerIds(this.TableName);
				this.tableCreated = true;
				this.table.TableName = this.TableName;
				this.manager.SendRow(new[] { this.table }, new[] { this.TableName });

				return this.TableName;
			}
		}

		private sealed class PrivilegesTableHolder : TableHolder
		{
			private ICollection<PrivilegeInfo> privileges;
			private int[] mask;

			public PrivilegesTableHolder(ICollection<PrivilegeInfo> privileges, BulkDataManager manager)
				: base(manager)
			{
				this.privileges = privileges;
				// The first privilege's mask length sizes the buffer with the same rounding as
				// FillRoles, so 40 bits gives 2 ints.
				int maskLength = privileges.First().Mask.Length;
				this.mask = new int[maskLength / 32 + (maskLength % 32 > 0 ? 1 : 0)];
			}

			public override string CreateTable()
			{
				this.manager.CheckSessionId();
				this.table = this.manager.CreatePrivilegeTable(true);

				int id = 0;
				foreach (PrivilegeInfo privilege in this.privileges)
				{
					DataRow row = this.table.NewRow();
					// Ids are local to this temporary table and start at 0.
					row["PrivilegesID"] = id++;
					row["roleType"] = privilege.PrivilegeType;
					row["Name"] = privilege.Name;
					privilege.Mask.CopyTo(this.mask, 0);

					for (int i = 0; i < this.mask.Length; i++)
					{
						row[string.Format("Privileges{0}", i)] = this.mask[i];
					}

					this.table.Rows.Add(row);
				}

				this.TableName = this.manager.GenerateTableName();
				this.manager.dataBaseOperator.CreateTablePrivileges(this.TableName);
				this.tableCreated = true;
				this.table.TableName = this.TableName;
				this.manager.SendRow(new[] { this.table }, new[] { this.TableName });

				return this.TableName;
			}
		}
		#endregion

		#region sends

		/// <summary>
		/// Throws when the loaded highest object or property-value id has reached limitIds32; with
		/// a limit of 1000, an ObjectId of 1000 fails and 999 passes. A negative limit skips the
		/// check.
		/// </summary>
		private void CheckSessionIdConstraints()
		{
			if (this.limitIds32 < 0)
			{
				return;
			}

			if (this.indexes.ObjectId >= this.limitIds32)
			{
				throw new DatabaseIdExceededException(this.indexes.ObjectId, this.limitIds32, "ObjectId");
			}

			if (this.indexes.PropertyValueId >= this.limitIds32)
			{
				throw new DatabaseIdExceededException(this.indexes.PropertyValueId, this.limitIds32, "PropertyValueId");
			}
		}

		#endregion

		/// <summary>
		/// Closes the connection and logs errors instead of throwing, so disposal and constructor
		/// cleanup can continue.
		/// </summary>
		private void DisposeOperator()
		{
			try
			{
				if (this.dataBaseOperator != null)
				{
					this.dataBaseOperator.CloseConnection();
				}
			}
			catch (Exception ex)
			{
				this.traceLogger.TraceError("Error at database access disposal on BulkDataManager session finalizer or disposal:", ex);
			}
		}
		#endregion

		#region Insert

		/// <summary>
		/// Called before every batch; the bulk initiator receives PerformBulkCreate as the action
		/// that starts the operator's bulk operation.
		/// </summary>
		private void CheckBulkInited()
		{
			this.bulkInitiator.InitBulk(this.PerformBulkCreate);
		}

		private void PerformBulkCreate()
		{
			this.dataBaseOperator.InitBulkOperation2();
		}

		/// <summary>
		/// Ends the bulk operation.
		/// </summary>
		public void EndBulk()
		{
			// Hands the matching end action to the bulk initiator.
			this.bulkInitiator.DeinitBulk(this.PerformBulkDestroy);
		}

		private void PerformBulkDestroy()
		{
			this.dataBaseOperator.EndBulkOperation2();
		}
		#endregion
	}
}
