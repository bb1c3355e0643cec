using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Threading;
using Ellavan.Common.SitLib.Upload.DataBase.ConfRep;
using Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting;
using Ellavan.Common.SitLib.Upload.Properties;
using Ellavan.Common.SitLib.Utils;

namespace Ellavan.Common.SitLib.Upload.DataBase
{
    /// <summary>
    ///     Manager for writing data into database
    /// </summary>
    public partial class BulkDataManager : IDisposable
    {
        #region Fields

        /// <summary>
        ///     Connection string
        /// </summary>
        private readonly string _connStr;

        /// <summary>
        ///     Read-Only Deployment Group ID
        /// </summary>
        private readonly Guid _deploymentGroup;

        /// <summary>
        ///     Database server name
        /// </summary>
        private readonly string _dbServerName;

        /// <summary>
        ///     Connection timeout
        /// </summary>
        private readonly int _connectionTimeoutSeconds;

        /// <summary>
        ///     Command timeout
        /// </summary>
        private readonly int _commandTimeoutSeconds;

        /// <summary>
        ///     Invoke action in session creation context.
        /// </summary>
        private readonly Action<Action> _invokeInSessionCreationContext;

        /// <summary>
        ///     Security context to be used while invoking action on session creation context.
        /// </summary>
        private readonly SecurityContext _invokingActionSecurityContext;

        /// <summary>
        ///     Logger for all connections
        /// </summary>
        private readonly ITraceLogger _logger;

        /// <summary>
        ///     Maximum allowed id (exclusive)
        /// </summary>
        private readonly int _maxIdExclusive;

        /// <summary>
        ///     Limits for bulks size
        /// </summary>
        private SitImportOptions.BulkImportLimits bulkLimits;

        /// <summary>
        ///     Database operator (for calling SPs only)
        /// </summary>
        private readonly IDatabaseOperator _operator;

        /// <summary>
        ///     ConfRep id passed to the session operations
        /// </summary>
        private readonly int _maximumConfRepId;

        /// <summary>
        ///     Bulk initiator
        /// </summary>
        private readonly IBulkInitiator _initiator;

        /// <summary>
        ///     Current size of ConfRepObjects bulk
        /// </summary>
        private int _confObjectsBulkSize;

        /// <summary>
        ///     Count of security entries waiting to be written
        /// </summary>
        private int _securityEntriesInDatabase;

        /// <summary>
        ///     Cancellation token.
        /// </summary>
        private readonly ICancellationToken _cancellationToken;

        /// <summary>
        ///     Waiting handle for termination.
        /// </summary>
        private readonly RegisteredWaitHandle _waitHandle;

        /// <summary>
        ///     Collection of destination session tables.
        /// </summary>
        private Dictionary<string, long> tableRows = new Dictionary<string, long>();

        /// <summary>
        ///     Constraint check policy.
        /// </summary>
        private readonly ConstraintCheck _constraintCheck;

        /// <summary>
        ///     Bulk operations object.
        /// </summary>
        private readonly SQLBulkCopyManager _bulkCopy;

        /// <summary>
        /// Information about foreign keys in dbo.ConfSecurityACL.
        /// </summary>
        private AclForeignKeyInfo _fkInfo;

        /// <summary>
        ///     Bulk list of Configuration Objects
        /// </summary>
        private List<ObjectRecord> _confObjectsBulk = new List<ObjectRecord>();

        /// <summary>
        ///     Bulk list of Security Objects
        /// </summary>
        private List<SubjectPermissionRecord> _securityObjectsBulk = new List<SubjectPermissionRecord>();

        /// <summary>
        ///     Bulk list of Security ACLs
        /// </summary>
        private List<SecurityAclRecord> _securityAclBulk = new List<SecurityAclRecord>();

        /// <summary>
        ///     Bulk list of Subject memberships
        /// </summary>
        private List<MembershipRecord> _membershipBulk = new List<MembershipRecord>();

        /// <summary>
        ///     Bulk list of Object Risks
        /// </summary>
        private List<RiskAssessmentRecord> _objectRiskBulk = new List<RiskAssessmentRecord>();

        /// <summary>
        ///     Bulk list of sql permissions.
        /// </summary>
        private List<SqlPermissionRecord> _sqlPermissionBulk = new List<SqlPermissionRecord>();

        /// <summary>
        ///     Primary keys for conf rep objects
        /// </summary>
        private SessionCounters _objectPrimaryKeys = new SessionCounters();

        /// <summary>
        ///     Primary keys for zero session conf rep object (during importing the same session)
        /// </summary>
        private SessionCounters _zeroObjectPrimaryKeys = new SessionCounters();

        /// <summary>
        ///     Table dbo.ConfObjectTypes
        /// </summary>
        private Dictionary<string, int> _confObjectTypes = new Dictionary<string, int>();

        /// <summary>
        ///     Table dbo.ConfObjectProperties
        /// </summary>
        private Dictionary<PropertyKey, int> _confObjectProperties = new Dictionary<PropertyKey, int>(new PermissionKeyComparer());

        /// <summary>
        ///     Table dbo.ConfObjectComputers
        /// </summary>
        private Dictionary<string, int> _confObjectComputers = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        ///     Table dbo.ConfObjectItemes
        /// </summary>
        private Dictionary<string, int> _confObjectItems = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        #endregion

        #region Class members

        /// <summary>
        /// Initializes a new instance of the <see cref="T:BulkDataManager"/> instance.
        /// </summary>
        /// <param name="connStr">Connection string to database HOST.</param>
        /// <param name="dbServerName">Database server name.</param>
        /// <param name="deploymentGroup">Read-only deployment group id.</param>
        /// <param name="invokeInSessionCreationContext">Action that should supply implementation that will be performing the specified action in session creation context.</param>
        /// <param name="connectionTimeoutSeconds">Database connection timeout.</param>
        /// <param name="commandTimeoutSeconds">Database command execution timeout.</param>
        /// <param name="constraintCheck">Database constraints check policy.</param>
        /// <param name="limits">Bulk upload limits.</param>
        /// <param name="maximumConfRepId">ConfRep id passed to the session operations.</param>
        /// <param name="initiator">Bulk handling operations.</param>
        /// <param name="logger">Tracing logger.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <param name="maxIdExclusive">Maximum allowed id (exclusive).</param>
        /// <param name="databaseProvider">Database operator provider.</param>
        /// <param name="aclForeignKeyInfo">Acl foreign key info.</param>
        /// <summary>
        /// The same manager with no limit on the database ids (maxIdExclusive -1 skips the check).
        /// </summary>
        internal BulkDataManager(string connStr, string dbServerName,
            Guid deploymentGroup, Action<Action> invokeInSessionCreationContext,
            int connectionTimeoutSeconds, int commandTimeoutSeconds,
            ConstraintCheck constraintCheck, SitImportOptions.BulkImportLimits limits, int maximumConfRepId,
            IBulkInitiator initiator, ITraceLogger logger, ICancellationToken cancellationToken,
            IValueSupplier<IDatabaseOperator> databaseProvider, AclForeignKeyInfo aclForeignKeyInfo)
            : this(connStr, dbServerName, deploymentGroup, invokeInSessionCreationContext, connectionTimeoutSeconds,
                commandTimeoutSeconds, constraintCheck, limits, maximumConfRepId, initiator, logger, cancellationToken, -1,
                databaseProvider, aclForeignKeyInfo)
        {
        }

        internal BulkDataManager(string connStr, string dbServerName,
            Guid deploymentGroup, Action<Action> invokeInSessionCreationContext,
            int connectionTimeoutSeconds, int commandTimeoutSeconds,
            ConstraintCheck constraintCheck, SitImportOptions.BulkImportLimits limits, int maximumConfRepId,
            IBulkInitiator initiator, ITraceLogger logger, ICancellationToken cancellationToken, int maxIdExclusive,
            IValueSupplier<IDatabaseOperator> databaseProvider, AclForeignKeyInfo aclForeignKeyInfo)
        {
            _dbServerName = dbServerName;
            _deploymentGroup = deploymentGroup;
            _connStr = connStr;
            // When no invoker is supplied, actions run directly on the calling thread, so every
            // later call through _invokeInSessionCreationContext can assume a non-null delegate.
            _invokeInSessionCreationContext = invokeInSessionCreationContext ?? (action => action());
            _logger = logger;
            _connectionTimeoutSeconds = connectionTimeoutSeconds;
            _commandTimeoutSeconds = commandTimeoutSeconds;
            _constraintCheck = constraintCheck;
            bulkLimits = limits;
            _maximumConfRepId = maximumConfRepId;
            _initiator = initiator;
            _maxIdExclusive = maxIdExclusive;
            _fkInfo = aclForeignKeyInfo;
            try
            {
                _operator = databaseProvider.GetValue();
                _operator.TraceEvent += _dbOperator_TraceEvent;
                if (cancellationToken == null)
                    throw new ArgumentNullException(Resources.Logger_Exception_RequiredParameterMissing, string.Empty);

                _bulkCopy = new SQLBulkCopyManager(connectionTimeoutSeconds, commandTimeoutSeconds, constraintCheck, _invokeInSessionCreationContext, logger);
                _cancellationToken = cancellationToken;
                // The wait is registered with executeOnlyOnce set to true, so OnCancel runs at
                // most once, and only when the token's handle is signalled. Timeout.Infinite means
                // timedOut is never true.
                _waitHandle = ThreadPool.RegisterWaitForSingleObject(cancellationToken.WaitHandle, OnCancel, null, Timeout.Infinite, true);
                if (invokeInSessionCreationContext != null)
                {
                    // The security context is captured only when the caller supplied its own
                    // invoker. Trace callbacks from the operator may then arrive on another
                    // thread, and they are logged under this captured identity.
                    _invokingActionSecurityContext = SecurityContext.Capture();
                    if (_invokingActionSecurityContext == null)
                    {
                        _logger.TraceError(Resources.Security_Exception_CannotCaptureSecurityContext);
                    }
                }
            }
            catch (Exception)
            {
                // If construction fails, the operator connection, the registered wait and the
                // captured context are released here, because Dispose will never be called on an
                // object that was never constructed. The original exception is then rethrown.
                DisposeOperator();
                if (_waitHandle != null)
                    _waitHandle.Unregister(null);
                if (_invokingActionSecurityContext != null)
                    _invokingActionSecurityContext.Dispose();
                throw;
            }
        }

        private void _dbOperator_TraceEvent(object sender, object e)
        {
            if (_invokingActionSecurityContext != null)
            {
                // A captured SecurityContext cannot be passed to SecurityContext.Run more than
                // once, so each trace event runs on a fresh copy, and the captured original stays
                // usable.
                using (var ctx = _invokingActionSecurityContext.CreateCopy())
                {
                    SecurityContext.Run(ctx, delegate
                    {
                        this._logger.TraceVerbose(string.Format(Resources.Logger_Verbose_Trace, e));
                    }, null);
                }
            }
            else
            {
                this._logger.TraceVerbose(string.Format(Resources.Logger_Verbose_Trace, e));
            }
        }

        /// <summary>
        ///     Limits for the bulks size
        /// </summary>
        public SitImportOptions.BulkImportLimits BulkLimits
        {
            get
            {
                return this.bulkLimits;
            }
            set
            {
                this.bulkLimits = value;
            }
        }

        /// <summary>
        ///     Per-table rows count.
        /// </summary>
        public IDictionary<string, long> TableRows
        {
            get
            {
                // A copy is returned, so callers cannot change the running per-table totals kept
                // by WriteDataToDatabase.
                return new Dictionary<string, long>(this.tableRows);
            }
        }

        /// <summary>
        ///     Called when cancellation token changes its state to Canceled.
        /// </summary>
        /// <param name="state">State object.</param>
        /// <param name="timedOut">True, if wait operation has timed out.</param>
        private void OnCancel(object state, bool timedOut)
        {
            // This cancels whatever the database operator is currently running. It is invoked from
            // a thread-pool thread when the cancellation token is signalled.
            _operator.Cancel();
        }

        /// <summary>
        ///     Writes the ConfRep object data
        /// </summary>
        /// <param name="objectId">Object ID</param>
        /// <param name="icrov2">ConfRep object data to store</param>
        public void AddObjectData(int objectId, IConfRepObjectValue2 icrov2)
        {
            if (icrov2.ConfRepObject == null)
                throw new ArgumentException("Invalid argument ConfRep object is null");
            Write(icrov2, new ObjectIdInfo(objectId), new ObjectIdInfo(IdSourceType.None), false);
        }

        /// <summary>
        ///     Writes the ConfRep object data
        /// </summary>
        /// <param name="objectId">Object ID</param>
        /// <param name="icrov2">ConfRep object data to store</param>
        public void Write(int objectId, IConfRepObjectValue2 icrov2)
        {
            if (icrov2.ConfRepObject != null)
                Write(icrov2, new ObjectIdInfo(objectId), new ObjectIdInfo(IdSourceType.None), false);
            else
                throw new ArgumentException("Invalid argument ConfRep object is null");
        }

        /// <summary>
        ///     Writes the ConfRep object data
        /// </summary>
        /// <param name="icrov2">ConfRep object data to store</param>
        public int Write(IConfRepObjectValue2 icrov2)
        {
            return Write(icrov2, new ObjectIdInfo(IdSourceType.Increment), new ObjectIdInfo(IdSourceType.None), false).Id;
        }

        /// <summary>
        ///     Writes the ConfRep object data
        /// </summary>
        /// <param name="icrov2">ConfRep object data to store</param>
        /// <param name="parentId">Object parent ID</param>
        public int Write(IConfRepObjectValue2 icrov2, int parentId)
        {
            return Write(icrov2, new ObjectIdInfo(IdSourceType.Increment), new ObjectIdInfo(parentId), true).Id;
        }

        /// <summary>
        ///     Writes the ConfRep object data
        /// </summary>
        /// <param name="icrov2">ConfRep object data to store</param>
        /// <param name="idInfo">Information about writing id</param>
        /// <param name="parentIdInfo">Information about parent writing id</param>
        /// <param name="parentImported">If equals to true, than parent is only imported to database and 
        ///  should not written by itself, but refer to this parent</param>
        /// <returns></returns>
        public WriteResult Write(IConfRepObjectValue2 icrov2, ObjectIdInfo idInfo, ObjectIdInfo parentIdInfo, bool parentImported)
        {
            var bulk = new ObjectRecord()
                       {
                           objectValue = icrov2
                       };

            int id;
            // With Increment, the next id is the current maximum plus one, and the counter is
            // advanced at once. Example: the maximum is 41, the object gets 42 and the maximum
            // becomes 42. After InitializeSession resets the maximum to -1, the first object gets
            // 0.
            switch (idInfo.IdSource)
            {
                case IdSourceType.Increment:
                    id = _objectPrimaryKeys.GetObjectsMaxId() + 1;
                    _objectPrimaryKeys.SetObjectsMaxId(id);
                    bulk.objectId = id;
                    break;
                case IdSourceType.Explicit:
                    bulk.objectId = idInfo.Id;
                    break;
                case IdSourceType.None:
                    // Callers must pick a concrete id source for the object itself; None is only
                    // valid for the parent.
                    throw new ArgumentOutOfRangeException("idInfo", idInfo.IdSource, null);
            }

            // An Increment parent takes the next id after the object's own. Example: the maximum
            // is 41, the object gets 42 and its parent gets 43.
            switch (parentIdInfo.IdSource)
            {
                case IdSourceType.Increment:
                    id = _objectPrimaryKeys.GetObjectsMaxId() + 1;
                    _objectPrimaryKeys.SetObjectsMaxId(id);
                    bulk.parentId = id;
                    break;
                case IdSourceType.Explicit:
                    bulk.parentId = parentIdInfo.Id;
                    break;
                case IdSourceType.None:
                    // -1 means "no parent". WriteConfObject then leaves both parent columns empty,
                    // and the returned WriteResult carries no parent id.
                    bulk.parentId = -1;
                    break;
            }

            bulk.parentImported = parentImported;

            _confObjectsBulk.Add(bulk);

            // The declared size of each object is summed, so a batch is also flushed by volume and
            // not only by count (see FlushIfNeeded).
            _confObjectsBulkSize += icrov2.Size;

            FlushIfNeeded();

            // The parent id is returned only when one was assigned, so callers can tell root
            // objects apart.
            return (bulk.parentId != -1) ? new WriteResult(bulk.objectId, bulk.parentId) : new WriteResult(bulk.objectId);
        }

        /// <summary>
        /// Writes an acl id to ace list map
        /// </summary>
        /// <param name="aclIdToAcl">Acl id to ace list map</param>
        /// <param name="existingAcl">True, if specified ACLs are already stored in the database.</param>
        public void WriteSecurity(IEnumerable<KeyValuePair<Guid, IConfRepSecurityValue2>> aclIdToAcl, bool existingAcl)
        {
            foreach (var acl in aclIdToAcl)
            {
                SecurityAclRecord bulk = new SecurityAclRecord
                {
                    aclValue = acl.Value,
                    aclId = acl.Key,
                    isExistingAcl = existingAcl

                };
                _securityAclBulk.Add(bulk);
                // The count is of security entries, not ACLs, and it drives
                // FlushSubjectOnObjectPermissions. One ACL with many entries can trigger a flush
                // on its own.
                _securityEntriesInDatabase += bulk.aclValue.SecurityEntries.Count;
                // The check runs after each ACL, so a flush can happen partway through the
                // enumeration.
                FlushIfNeeded();
            }
        }

        /// <summary>
        ///     Writes an object to group id map and the passed acl id to acl map from IConfRepSecurityValue. Also adds (object id to acl id) pair to
        ///     security objects list.
        /// </summary>
        /// <param name="objectToAclId">Map from object id to acl id</param>
        /// <param name="aclIdToAcl">Map from acl id to list of acl entries</param>
        /// <param name="permissionRoots">Permission roots list.</param>
        public void WriteSecurity(IEnumerable<KeyValuePair<int, Guid>> objectToAclId,
            IEnumerable<KeyValuePair<Guid, IConfRepSecurityValue2>> aclIdToAcl,
            ICollection<int> permissionRoots)
        {
            // The roots are copied into a hash set for constant-time lookup. Any object that is
            // not listed as a permission root is recorded as inherited.
            HashSet<int> permission_roots = new HashSet<int>(permissionRoots);

            // The ACLs are queued before the object-to-ACL links that refer to them.
            WriteSecurity(aclIdToAcl, false);                 // Write to security acl

            // Write to security objects
            foreach (var objectId in objectToAclId)
            {
                // Membership in permissionRoots is the only input that decides the inherited flag
                // here.
                bool inherited = !permission_roots.Contains(objectId.Key);

                SubjectPermissionRecord bulk = new SubjectPermissionRecord()
                {
                    objectId = objectId.Key,
                    aclId = objectId.Value,
                    inherited = inherited
                };
                _securityObjectsBulk.Add(bulk);
                FlushIfNeeded();
            }
        }
        /// <summary>
        ///     Writes an object to group id map and the passed acl id to acl map from IConfRepSecurityValue. Also adds (object id to acl id) pair to
        ///     security objects list.
        /// </summary>
        /// <param name="objectToAclId">Map from object id to acl id</param>
        /// <param name="aclIdToAcl">Map from acl id to list of acl entries IConfRepSecurityValue.</param>
        /// <param name="inherited">If true, the ACL will be written as inherited.</param>
        public void WriteSecurity(IEnumerable<KeyValuePair<int, Guid>> objectToAclId, IEnumerable<KeyValuePair<Guid, IConfRepSecurityValue2>> aclIdToAcl, bool inherited)
        {
            // The ACLs are queued first, as in the overload above. Here, one inherited value is
            // applied to every link.
            WriteSecurity(aclIdToAcl, false);                 // Write to security acl

            // Write to security objects
            foreach (var objectId in objectToAclId)
            {
                SubjectPermissionRecord bulk = new SubjectPermissionRecord()
                {
                    objectId = objectId.Key,
                    aclId = objectId.Value,
                    inherited = inherited
                };
                _securityObjectsBulk.Add(bulk);
                FlushIfNeeded();
            }
        }

        /// <summary>
        ///     Writes the risk assesment data
        /// </summary>
        /// <param name="raReportId">Report Id</param>
        /// <param name="objectId">Object Id</param>
        public void WriteRiskAssesmentData(int raReportId, int objectId)
        {
            RiskAssessmentRecord bulk = new RiskAssessmentRecord();
            bulk.SetObjectId(objectId);
            bulk.SetRaReportId(raReportId);

            _objectRiskBulk.Add(bulk);
            FlushIfNeeded();
        }

        /// <summary>
        ///     Write sql permission with the specified object id.
        /// </summary>
        /// <param name="aceId">Permission ace id.</param>
        /// <param name="grantorObjectId">Grantor object id.</param>
        /// <param name="grantMask">Grant mask ints.</param>
        /// <param name="denyMask">Deny mask ints.</param>
        public void WriteSqlPermission(int aceId, int grantorObjectId, int[] grantMask, int[] denyMask)
        {
            // Each mask holds at most four ints. Shorter arrays fill only the leading columns, and
            // the remaining columns keep their default of 0.
            if (grantMask.Length > 4)
                throw new ArgumentOutOfRangeException("grantMask", grantMask.Length, null);
            if (denyMask.Length > 4)
                throw new ArgumentOutOfRangeException("denyMask", denyMask.Length, null);

            SqlPermissionRecord spdr = new SqlPermissionRecord();
            spdr.SetAceId(aceId);
            spdr.SetGrantorObjectId(grantorObjectId);
            spdr.SetGrantMask(grantMask);
            spdr.SetDenyMask(denyMask);
            _sqlPermissionBulk.Add(spdr);
            FlushIfNeeded();
        }

        /// <summary>
        ///     Writes bulk of objects to db
        /// </summary>
        /// <param name="bulk">Bulk data</param>
        /// <param name="primaryKeys">Conf object primary keys</param>
        private void WriteObjectBulk(IList<ObjectRecord> bulk, SessionCounters primaryKeys)
        {
            // Every bulk writer needs an active session id, and the bulk operation must be started
            // before any tables are built.
            AssertSessionId();
            EnsureBulkInitialized();
            DataTable confObjects = null;
            DataTable confPropertyValues = null;
            DataTable confObjectMainProperties = null;

            try
            {
                confObjects = GetTable(TableKind.ConfObjects);
                confPropertyValues = GetTable(TableKind.ConfPropertyValues);
                confObjectMainProperties = GetTable(TableKind.ConfObjectMainProperties);
                foreach (var confObject in bulk)
                {

                    try
                    {
                        IConfRepObjectValue2 ro = confObject.objectValue;
                        //object and item
                        if (ro.ConfRepObject != null)
                        {
                            // An object row, and its main-property row, is written only when
                            // ConfRepObject is present. Property values below are still written
                            // against confObject.objectId either way.
                            WriteConfObject(confObjects, ro.ConfRepObject, confObject.objectId, confObject.parentId, confObject.parentImported, primaryKeys.GetSessionId());
                            
                            // A main-property row exists only for objects that carry an
                            // ObjectGuid.
                            if (ro.ObjectGuid.HasValue == true)
                            {
                                WriteObjectMainProperty(confObjectMainProperties, confObject.objectId, ro.ObjectGuid.Value, primaryKeys.GetSessionId());
                            }
                        }
                       
                        foreach (IConfRepObjectPropertyValue ropv in ro.PropertyValues)
                        {
                            // The property-value row key comes from a session-wide counter that is
                            // advanced before use. Starting from -1, the first property value gets
                            // key 0, and keys continue across batches.
                            primaryKeys.SetPropertyValuesMaxId(primaryKeys.GetPropertyValuesMaxId() + 1);
                            WriteObjectPropertyValue(confPropertyValues, ropv, primaryKeys.GetPropertyValuesMaxId(), confObject.objectId, primaryKeys.GetSessionId());
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation is rethrown so that it stops the whole batch.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // A failure caused by cancellation surfaces as cancellation. Any other
                        // per-object failure is logged, the loop moves on to the next object, and
                        // the rest of the batch is still written.
                        _cancellationToken.ThrowIfCancellationRequested();
                        _logger.TraceError(ex.ToString());
                    }
                }

                // All three tables of an object batch are passed to the bulk copy together, in the
                // order objects, property values, main properties.
                WriteDataToDatabase(new DataTable[] { confObjects, confPropertyValues, confObjectMainProperties }
                    , new string[] { confObjects.TableName, confPropertyValues.TableName, confObjectMainProperties.TableName });
            }
            finally
            {
                if (confObjects != null)
                    confObjects.Dispose();
                if (confPropertyValues != null)
                    confPropertyValues.Dispose();
                if (confObjectMainProperties != null)
                    confObjectMainProperties.Dispose();
            }
        }

        /// <summary>
        ///     Writes subject memberships
        /// </summary>
        /// <param name="bulk">Bulk data</param>
        /// <param name="primaryKeys">Conf object primary keys</param>
        private void WriteSubjectOnObjectPermissions(IList<MembershipRecord> bulk, SessionCounters primaryKeys)
        {
            AssertSessionId();
            EnsureBulkInitialized();

            DataTable membership = null;

            try
            {
                membership = GetTable(TableKind.ConfSubjectMembership);
                foreach (var bulkData in bulk)
                {
                    // Membership rows are written without a RowKey value.
                    WriteSubjectMembership(membership, bulkData.GetMemberId(), bulkData.GetGroupId(), primaryKeys.GetSessionId());
                }

                WriteDataToDatabase(new DataTable[] { membership }, new string[] { membership.TableName });
            }
            finally
            {
                if (membership != null)
                    membership.Dispose();
            }
        }

        /// <summary>
        ///     Writes risks assesment data
        /// </summary>
        /// <param name="bulk">Bulk data</param>
        /// <param name="primaryKeys">Conf object primary keys</param>
        private void WriteObjectRiskPermissions(IList<RiskAssessmentRecord> bulk, SessionCounters primaryKeys)
        {
            AssertSessionId();
            EnsureBulkInitialized();

            DataTable objectRisk = null;

            try
            {
                objectRisk = GetTable(TableKind.ConfObjectsRisks);
                foreach (var bulkData in bulk)
                {
                    WriteObjectRisk(objectRisk, bulkData.GetObjectId(), bulkData.GetRaReportId(), primaryKeys.GetSessionId());
                }

                WriteDataToDatabase(new DataTable[] { objectRisk }, new string[] { objectRisk.TableName });
            }
            finally
            {
                if (objectRisk != null)
                    objectRisk.Dispose();
            }
        }

        /// <summary>
        ///     Writes sql permissions.
        /// </summary>
        /// <param name="bulk">Bulk data.</param>
        /// <param name="primaryKeys">Conf object primary keys.</param>
        private void WriteSqlPermissions(IList<SqlPermissionRecord> bulk, SessionCounters primaryKeys)
        {
            AssertSessionId();
            EnsureBulkInitialized();

            DataTable sqlPermission = null;
            try
            {
                sqlPermission = GetTable(TableKind.SQLPermissions);
                foreach (var bulkData in bulk)
                {
                    WriteSqlPermission(sqlPermission, bulkData, primaryKeys.GetSessionId());
                }

                WriteDataToDatabase(new DataTable[] { sqlPermission }, new string[] { sqlPermission.TableName });
            }
            finally
            {
                if (sqlPermission != null)
                    sqlPermission.Dispose();
            }
        }

        /// <summary>
        ///     Writes the security tables
        /// </summary>
        /// <param name="securityList">Security list</param>
        /// <param name="securityObjects">Security objects</param>
        /// <param name="primaryKeys">Conf object primary keys</param>
        private void WriteSecurity(IList<SecurityAclRecord> securityList, IList<SubjectPermissionRecord> securityObjects, SessionCounters primaryKeys)
        {
            AssertSessionId();
            EnsureBulkInitialized();

            DataTable confSecObjects = null;
            DataTable subjectOnObjectPermissions = null;
            DataTable confSecAcl = null;

            try
            {
                confSecObjects = GetTable(TableKind.ConfSecurityObjects);
                subjectOnObjectPermissions = GetTable(TableKind.SubjectOnObjectPermissions);
                confSecAcl = GetTable(TableKind.ConfSecurityACL);

                foreach (var securityObjectAcl in securityList)
                {
                    if (!securityObjectAcl.isExistingAcl)
                    {
                        // ACLs already stored in the database (isExistingAcl) get no new
                        // ConfSecurityACL row, but their entries are still written to
                        // SubjectOnObjectPermissions.
                        WriteSecurityAcl(confSecAcl, securityObjectAcl.aclId, primaryKeys.GetSessionId(), securityObjectAcl.aclValue.AclType, string.Empty);
                    }
                    foreach (IConfRepSecurityEntry secEnt in securityObjectAcl.aclValue.SecurityEntries)
                    {
                        // Each security entry becomes one permission row under its ACL id.
                        WriteSubjectOnObjectPermissionRow(subjectOnObjectPermissions, securityObjectAcl.aclId, primaryKeys.GetSessionId(), secEnt);
                    }
                }

                foreach (var securityObject in securityObjects)
                {
                    WriteSecurityObject(confSecObjects, securityObject.objectId, securityObject.aclId, primaryKeys.GetSessionId(), securityObject.inherited);
                }

                // ACL rows are listed first, then object links, then permission rows.
                WriteDataToDatabase(new DataTable[] { confSecAcl, confSecObjects, subjectOnObjectPermissions },
                    new string[] { confSecAcl.TableName, confSecObjects.TableName, subjectOnObjectPermissions.TableName });
            }
            finally
            {
                if (confSecObjects != null)
                    confSecObjects.Dispose();
                if (subjectOnObjectPermissions != null)
                    subjectOnObjectPermissions.Dispose();
                if (confSecAcl != null)
                    confSecAcl.Dispose();
            }
        }

        /// <summary>
        /// Adds the specified computers to the database and caches their ids.
        /// </summary>
        /// <param name="computerNameList">List with unique computer names</param>
        internal void AddComputers(ICollection<string> computerNameList)
        {
            // Computer names go into a temporary table, which the database resolves into ids in
            // one set-based call. Disposing the builder drops that table.
            using (var table = new ComputerNameTable(computerNameList, this))
            {
                _invokeInSessionCreationContext(() =>
                {
                    string tableName = table.ExecuteCommand();
                    foreach (var computer in _operator.AddObjectComputerReturnId2(tableName, _objectPrimaryKeys.GetSessionId()))
                    {
                        // Returned ids overwrite any cached entry, so the cache follows the
                        // database for these names.
                        _confObjectComputers[computer.Key] = computer.Value;
                    }
                });
            }
        }

        /// <summary>
        /// Writes sql permission texts.
        /// </summary>
        /// <param name="permissionNameList">Permission names and masks.</param>
        /// <param name="serverObjectId">Server object id.</param>
        /// <param name="objectType">Object type.</param>
        public void FillSqlPermissionTexts(ICollection<SqlPermissionTextInfo> permissionNameList, int serverObjectId, string objectType)
        {
            using (var table = new SqlPermissionTextTable(permissionNameList, this))
            {
                _invokeInSessionCreationContext(() =>
                {
                    string tableName = table.ExecuteCommand();
                    // The object type id is resolved, and if needed created, inside the same
                    // invoked action that fills the temporary table.
                    _operator.AddSqlPermissionTexts(tableName, serverObjectId, GetConfObjectType(objectType), _objectPrimaryKeys.GetSessionId());
                });
            }
        }

        /// <summary>
        ///     Write subject membership
        /// </summary>
        /// <param name="memberId">Subject member id</param>
        /// <param name="groupId">Membership group id</param>
        public void WriteEffectiveMembership(Guid memberId, Guid groupId)
        {
            MembershipRecord bulk = new MembershipRecord();
            bulk.SetMemberId(memberId);
            bulk.SetGroupId(groupId);

            _membershipBulk.Add(bulk);
            FlushIfNeeded();
        }

        /// <summary>
        /// Flushes already written data if any limits were reached and executes corresponding bulk operation.
        /// </summary>
        private void FlushIfNeeded()
        {
            // Each buffer is checked against its own limit on every write, so several flushes can
            // happen in a single call.
            if (_confObjectsBulk.Count >= bulkLimits.ConfObjectsBulkCount
                || _confObjectsBulkSize >= bulkLimits.ConfObjectsMaxBulkSize)
            {
                FlushConfObjects();
            }
            // This threshold counts buffered security entries, not ACL records.
            if (_securityEntriesInDatabase >= bulkLimits.SubjectOnOjbectBulkCount)
            {
                FlushSubjectOnObjectPermissions();
            }
            // This flush also writes any buffered ACLs, together with the links.
            if (_securityObjectsBulk.Count >= bulkLimits.ConfSecurityObjectsBulkCount)
            {
                FlushSecurityTables();
            }
            if (_membershipBulk.Count >= bulkLimits.ConfSubjectMembershipBulkCount)
            {
                FlushEffectiveMembership();
            }
            if (_objectRiskBulk.Count >= bulkLimits.ConfObjectsRisksBulkCount)
            {
                FlushRiskAssessment();
            }

            if (_sqlPermissionBulk.Count >= bulkLimits.SqlPermissionsBulkCount)
            {
                FlushSqlPermissions();
            }
            // 163's nested sets share the membership limit, as in 162's copy of this class.
            if (nestedSetsList.Count >= bulkLimits.ConfSubjectMembershipBulkCount)
            {
                FlushNestedSets();
            }
        }

        /// <summary>
        /// Flushes confrep objects manually.
        /// </summary>
        private void FlushConfObjects()
        {
            // Write conf objects
            this.WriteObjectBulk(_confObjectsBulk, _objectPrimaryKeys);

            // The buffer and its size counter are reset together. Clearing only one would make
            // FlushIfNeeded misjudge the next batch.
            _confObjectsBulk.Clear();
            _confObjectsBulkSize = 0;
        }

        /// <summary>
        /// Flushes subject on object permissions manually.
        /// </summary>
        private void FlushSubjectOnObjectPermissions()
        {
            // Write subject on object permissions
            WriteSecurity(_securityAclBulk, new SubjectPermissionRecord[] { }, _objectPrimaryKeys);
            // Only ACLs and their entries are written here. Object-to-ACL links stay buffered
            // until FlushSecurityTables or Flush.
            _securityAclBulk.Clear();
            _securityEntriesInDatabase = 0;
        }

        /// <summary>
        /// Flushes security tables manually.
        /// </summary>
        private void FlushSecurityTables()
        {
            // Buffered objects are written first, so rows that refer to object ids reach the
            // database after the objects they refer to. The same order is used in the other
            // dependent flushes below.
            FlushConfObjects();

            // Write security tables
            WriteSecurity(_securityAclBulk, _securityObjectsBulk, _objectPrimaryKeys);
            _securityAclBulk.Clear();
            // The entry counter is reset together with the ACL buffer that it counts.
            _securityEntriesInDatabase = 0;
            _securityObjectsBulk.Clear();
        }

        /// <summary>
        /// Flushes effective membership manually.
        /// </summary>
        private void FlushEffectiveMembership()
        {
            // Objects are flushed before memberships, for the same ordering reason as in
            // FlushSecurityTables.
            FlushConfObjects();

            // Write subject membership
            WriteSubjectOnObjectPermissions(_membershipBulk, _objectPrimaryKeys);
            _membershipBulk.Clear();
        }

        /// <summary>
        /// Flushes risks assessment manually.
        /// </summary>
        private void FlushRiskAssessment()
        {
            // Objects are flushed before risk rows, which reference them through ConfigurationId.
            FlushConfObjects();

            // Write object risks
            WriteObjectRiskPermissions(_objectRiskBulk, _objectPrimaryKeys);
            _objectRiskBulk.Clear();
        }

        /// <summary>
        /// Flushes sql permissions manually.
        /// </summary>
        private void FlushSqlPermissions()
        {
            // Objects are flushed before SQL permissions.
            FlushConfObjects();

            // Write sql permissions
            WriteSqlPermissions(_sqlPermissionBulk, _objectPrimaryKeys);
            _sqlPermissionBulk.Clear();
        }

        /// <summary>
        /// Writes remaining data from bulks into database
        /// </summary>
        public void Flush()
        {
            // Write conf objects
            WriteObjectBulk(_confObjectsBulk, _objectPrimaryKeys);
            // The final flush uses the same order as the limit-driven flushes: objects first, then
            // the tables that depend on them.
            _confObjectsBulk.Clear();
            _confObjectsBulkSize = 0;

            // Write subject membership
            WriteSubjectOnObjectPermissions(_membershipBulk, _objectPrimaryKeys);
            _membershipBulk.Clear();

            // Write object risks
            WriteObjectRiskPermissions(_objectRiskBulk, _objectPrimaryKeys);
            _objectRiskBulk.Clear();

            // Write security tables
            WriteSecurity(_securityAclBulk, _securityObjectsBulk, _objectPrimaryKeys);
            _securityAclBulk.Clear();
            _securityEntriesInDatabase = 0;
            _securityObjectsBulk.Clear();

            // Write sql permissions
            WriteSqlPermissions(_sqlPermissionBulk, _objectPrimaryKeys);
            _sqlPermissionBulk.Clear();

            // Write nested sets (163)
            FlushNestedSets();
        }

        /// <summary>
        /// How many objects were written since the zero session state was captured.
        /// </summary>
        public int ObjectCount { get { return _objectPrimaryKeys.GetObjectsMaxId() - _zeroObjectPrimaryKeys.GetObjectsMaxId(); } }

        /// <summary>
        ///     Drop temporary table in database
        /// </summary>
        internal void DropTempTable(string tableName)
        {
            // A failure to drop a temporary table is logged and does not fail the caller, unless
            // the failure is due to cancellation.
            try
            {
                _invokeInSessionCreationContext(() =>
                {
                    _operator.DropTempTable(tableName);
                });
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _cancellationToken.ThrowIfCancellationRequested();
                _logger.TraceError(Resources.Logger_Exception_TraceFormat, ex);
            }
        }

        /// <summary>
        ///     Creates data table
        /// </summary>
        /// <param name="table">Table Type</param>
        /// <returns>Created table</returns>
        private DataTable GetTable(TableKind table)
        {
            // The column names and types of each table are what the bulk copy maps onto the
            // database tables. Renaming a column here changes that mapping.
            if (table == TableKind.ConfObjects)
            {
                return new DataTable("ConfObjects")
                       {
                           CaseSensitive = true,
                           Locale = CultureInfo.InvariantCulture,
                           Columns =
                           {
                               {"ConfigurationId", typeof (int)},
                               {"SessionId", typeof (int)},
                               {"ConfObjectTypeId", typeof (int)},
                               {"ObjectId", typeof (string)},
                               {"ObjectName", typeof (string)},
                               {"ObjectPath", typeof (string)},
                               {"ObjectSid", typeof (string)},
                               {"ConfObjectComputerId", typeof (int)},
                               {"ParentConfigurationId", typeof (int)},
                               {"ConfLogTypeId", typeof (int)},
                               {"ParentTempId", typeof (int)},
                               {"ConfObjectItemId", typeof (int)},
                               {"LogIsHidden", typeof (int)}
                           }
                       };
            }

            if (table == TableKind.ConfPropertyValues)
            {
                return new DataTable("ConfPropertyValues")
                       {
                           CaseSensitive = true,
                           Locale = CultureInfo.InvariantCulture,
                           Columns =
                           {
                               {"RowKey", typeof (int)},
                               {"ConfObjectPropetyId", typeof (int)},
                               {"ConfigurationId", typeof (int)},
                               {"SessionId", typeof (int)},
                               {"Value", typeof (string)},
                               {"IsMultivalued", typeof (int)}
                           }
                       };
            }

            if (table == TableKind.ConfSecurityACL)
            {
                return new DataTable("ConfSecurityACL")
                       {
                           CaseSensitive = true,
                           Locale = CultureInfo.InvariantCulture,
                           Columns =
                           {
                               {"AclId", typeof (Guid)},
                               {"SessionId", typeof (int)},
                               {"AclType", typeof (int)},
                               {"AclRaw", typeof (string)}
                           }
                       };
            }

            if (table == TableKind.ConfSecurityObjects)
            {
                return new DataTable("ConfSecurityObjects")
                       {
                           CaseSensitive = true,
                           Locale = CultureInfo.InvariantCulture,
                           Columns =
                           {
                               {"ObjectId", typeof (int)},
                               {"AclId", typeof (Guid)},
                               {"SessionId", typeof (int)},
                               {"Inherited", typeof (bool)}
                           }
                       };
            }

            if (table == TableKind.SubjectOnObjectPermissions)
            {
                return new DataTable("SubjectOnObjectPermissions")
                       {
                           CaseSensitive = true,
                           Locale = CultureInfo.InvariantCulture,
                           Columns =
                           {
                               {"SubjectId", typeof (Guid)},
                               {"PermissionId", typeof (Guid)},
                               {"AclId", typeof (Guid)},
                               {"SessionId", typeof (int)},
                               {"PermissionObjectId", typeof (int)}
                           }
                       };
            }

            if (table == TableKind.ConfSubjectMembership)
            {
                return new DataTable("ConfSubjectMembership")
                       {
                           CaseSensitive = true,
                           Locale = CultureInfo.InvariantCulture,
                           Columns =
                           {
                               {"RowKey", typeof (int)},
                               {"SubjectId", typeof (Guid)},
                               {"GroupSubjectId", typeof (Guid)},
                               {"SessionId", typeof (int)}
                           }
                       };
            }

            if (table == TableKind.ConfObjectsRisks)
            {
                return new DataTable("ConfObjectsRisks")
                       {
                           CaseSensitive = true,
                           Locale = CultureInfo.InvariantCulture,
                           Columns =
                           {
                               {"SessionId", typeof (int)},
                               {"ConfigurationId", typeof (int)},
                               {"ReportId", typeof (int)}
                           }
                       };
            }

            if (table == TableKind.ConfObjectMainProperties)
            {
                return new DataTable("ConfObjectMainProperties")
                       {
                           CaseSensitive = true,
                           Locale = CultureInfo.InvariantCulture,
                           Columns =
                           {
                               {"SessionId", typeof (int)},
                               {"ConfigurationId", typeof (int)},
                               {"ObjectGUID", typeof (Guid)}
                           }
                       };
            }

            // The SQL permission table is built in code: four base names plus their _ADMIN
            // variants give eight mask columns, each defaulting to 0.
            if (table == TableKind.SQLPermissions)
            {
                DataTable newTable = new DataTable("SQLPermissions");
                newTable.CaseSensitive = true;
                newTable.Locale = CultureInfo.InvariantCulture;

                newTable.Columns.Add("SessionId", typeof(int));
                newTable.Columns.Add("PermissionObjectId", typeof(int));
                newTable.Columns.Add("GrantorObjectId", typeof(int));

                string[] names = new string[] { "GRANT", "REVOKE", "DENY", "WITH_GRANT_OPTION" };

                foreach (string name in names.Concat(names.Select(x => x + "_ADMIN")))
                {
                    newTable.Columns.Add(new DataColumn(name, typeof(int)) { DefaultValue = 0 });
                }

                return newTable;
            }
            // Every TableKind value must be handled above, otherwise this throws.
            throw new ArgumentOutOfRangeException("table", table, null);
        }

        /// <summary>
        ///     Creates sql permission texts data table
        /// </summary>
        /// <returns>Sql permission texts table without data</returns>
        private DataTable GetSqlPermissionTextsTable()
        {
            DataTable permissionTexts = new DataTable();
            permissionTexts.CaseSensitive = true;
            permissionTexts.Locale = CultureInfo.InvariantCulture;
            permissionTexts.Columns.Add("CompactCode", typeof(string));
            permissionTexts.Columns.Add("PermissionName", typeof(string));

            foreach (string name in new string[] { "Mask1", "Mask2", "Mask3", "Mask4" })
            {
                // Mask columns default to 0, so permissions with fewer than four mask ints still
                // produce complete rows.
                permissionTexts.Columns.Add(new DataColumn(name, typeof(int)) { DefaultValue = 0 });
            }

            return permissionTexts;
        }

        /// <summary>
        ///     Creates data table with a column "ComputerName".
        /// </summary>
        /// <returns>Create computer name table.</returns>
        private DataTable GetComputerNameTable()
        {
            // The single column name must match what the operator's CreateTableComputerNames
            // expects.
            var table = new DataTable { CaseSensitive = true, Locale = CultureInfo.InvariantCulture };
            table.Columns.Add("ComputerName", typeof(string));
            return table;
        }

        /// <summary>
        /// Creates data table with a column "ComputerId".
        /// </summary>
        /// <returns>Create computer id table.</returns>
        private DataTable GetComputerIdTable()
        {
            var table = new DataTable { CaseSensitive = true, Locale = CultureInfo.InvariantCulture };
            table.Columns.Add("ComputerId", typeof(int));
            return table;
        }

        /// <summary>
        ///     Writes IConfRepObject data to ConfObjects table
        /// </summary>
        /// <param name="newTable">New table to write</param>
        /// <param name="ro">IConfRepObject data</param>
        /// <param name="id">Id</param>
        /// <param name="parentId">Parent object id</param>
        /// <param name="parentImported">If true, the object data should be written as parent</param>
        /// <param name="session">Session id</param>
        private void WriteConfObject(DataTable newTable, IConfRepObject2 ro, int id, int parentId, bool parentImported, int session)
        {
            // Only computer objects get a ConfObjectComputerId. For all other objects the column
            // is left empty.
            IConfRepComputerObject icro = ro as IConfRepComputerObject;
            DataRow dr = newTable.NewRow();

            dr["ConfigurationId"] = id;
            // An imported parent is referenced through ParentConfigurationId. Otherwise the id
            // goes to ParentTempId, and ParentConfigurationId stays empty.
            if (parentId != -1)
            {
                if (parentImported)
                    dr["ParentConfigurationId"] = parentId;
                else
                    dr["ParentTempId"] = parentId;
            }
            dr["SessionId"] = session;
            dr["ObjectId"] = ro.ObjectGUID;
            dr["ObjectName"] = ro.ObjectName;
            dr["ObjectPath"] = ro.ObjectPath;
            // The lookup may call the database the first time a type name appears (see
            // GetConfObjectType).
            dr["ConfObjectTypeId"] = GetConfObjectType(ro.ObjectType);
            dr["ObjectSid"] = ro.ObjectSid;
            if (icro != null)
                dr["ConfObjectComputerId"] = GetConfObjectComputerId(icro.ComputerName, ro.Item.Name);
            dr["ConfObjectItemId"] = GetConfObjectItemId(ro.Item.Name);
            dr["LogIsHidden"] = ro.Hidden;

            newTable.Rows.Add(dr);
        }

        /// <summary>
        ///     Writes IConfRepObjectPropertyValue data to ConfPropertyValues table
        /// </summary>
        /// <param name="newTable">New table to write</param>
        /// <param name="v">Property</param>
        /// <param name="rowkey">Row key</param>
        /// <param name="id">Id</param>
        /// <param name="session">Session id</param>
        private void WriteObjectPropertyValue(DataTable newTable, IConfRepObjectPropertyValue v, int rowkey, int id, int session)
        {
            int propId = GetConfObjectPropertyId(v.ObjectProperty);
            DataRow dr = newTable.NewRow();

            dr["RowKey"] = rowkey;
            dr["ConfObjectPropetyId"] = propId;
            dr["ConfigurationId"] = id;
            dr["SessionId"] = session;
            dr["Value"] = v.Value;
            // The flag is the inverse of IsSingleValued: single-valued gives 0 and multi-valued
            // gives 1.
            dr["IsMultivalued"] = (v.ObjectProperty.IsSingleValued) ? 0 : 1;
            newTable.Rows.Add(dr);
        }

        /// <summary>
        ///     Writes SID value to dbo.ConfSecurityACL
        /// </summary>
        /// <param name="newTable">Table to write</param>
        /// <param name="aclGuid">ID of ACL which converted to GUID</param>
        /// <param name="session">Session id</param>
        /// <param name="aclType">Acl type</param>
        /// <param name="aclXml">Acl xml</param>
        private static void WriteSecurityAcl(DataTable newTable, Guid aclGuid, int session, int aclType, string aclXml)
        {
            DataRow newRow = newTable.NewRow();

            newRow["AclId"] = aclGuid;
            newRow["SessionId"] = session;
            newRow["AclType"] = aclType;
            // An empty string is always passed for AclRaw from this class.
            newRow["AclRaw"] = aclXml;

            newTable.Rows.Add(newRow);
        }

        /// <summary>
        ///     Writes data to dbo.SubjectOnObjectPermissions
        /// </summary>
        /// <param name="newTable">Table to write</param>
        /// <param name="aclGuid">Id of ACL</param>
        /// <param name="session">Session id</param>
        /// <param name="secEnt">Security entry</param>
        private void WriteSubjectOnObjectPermissionRow(DataTable newTable, Guid aclGuid, int session, IConfRepSecurityEntry secEnt)
        {
            DataRow newRow = newTable.NewRow();

            newRow["SubjectId"] = secEnt.SubjectId;
            // Each permission row gets a fresh Guid, so writing the same entry twice produces two
            // distinct rows.
            newRow["PermissionId"] = Guid.NewGuid();
            newRow["AclId"] = aclGuid;
            newRow["SessionId"] = session;
            newRow["PermissionObjectId"] = secEnt.PermissionObjectId;

            newTable.Rows.Add(newRow);
        }

        /// <summary>
        ///     Writes data to dbo.ConfSecurityObjects
        /// </summary>
        /// <param name="newTable">Table to write</param>
        /// <param name="objectId">ObjectId</param>
        /// <param name="aclId">AclId</param>
        /// <param name="session">HashSession id</param>
        /// <param name="inherited">If true, the data should be written as inherited</param>
        private static void WriteSecurityObject(DataTable newTable, int objectId, Guid aclId, int session, bool inherited)
        {
            DataRow newRow = newTable.NewRow();

            newRow["ObjectId"] = objectId;
            newRow["AclId"] = aclId;
            newRow["SessionId"] = session;
            newRow["Inherited"] = inherited;

            newTable.Rows.Add(newRow);
        }

        /// <summary>
        ///     Writes data to dbo.ConfSubjectMembership
        /// </summary>
        /// <param name="newTable">Table to write</param>
        /// <param name="memberId">Member subject GUID</param>
        /// <param name="groupId">Group subject GUID</param>
        /// <param name="session">Session id</param>
        private static void WriteSubjectMembership(DataTable newTable, Guid memberId, Guid groupId, int session)
        {
            DataRow newRow = newTable.NewRow();

            newRow["SubjectId"] = memberId;
            newRow["GroupSubjectId"] = groupId;
            newRow["SessionId"] = session;

            newTable.Rows.Add(newRow);
        }

        /// <summary>
        ///     Writes data to dbo.ConfObjectsRisks
        /// </summary>
        /// <param name="newTable">Table to write</param>
        /// <param name="objectId">Object id</param>
        /// <param name="reportId">Report id</param>
        /// <param name="session">Session id</param>
        private static void WriteObjectRisk(DataTable newTable, int objectId, int reportId, int session)
        {
            DataRow newRow = newTable.NewRow();

            newRow["ConfigurationId"] = objectId;
            newRow["ReportId"] = reportId;
            newRow["SessionId"] = session;

            newTable.Rows.Add(newRow);
        }

        /// <summary>
        ///     Writes data to dbo.ConfObjectMainProperties
        /// </summary>
        /// <param name="newTable">Table to write</param>
        /// <param name="objectId">Objecut id</param>
        /// <param name="mainId">Main id</param>
        /// <param name="session">Session id</param>
        private static void WriteObjectMainProperty(DataTable newTable, int objectId, Guid mainId, int session)
        {
            DataRow newRow = newTable.NewRow();

            newRow["ConfigurationId"] = objectId;
            newRow["ObjectGUID"] = mainId;
            newRow["SessionId"] = session;

            newTable.Rows.Add(newRow);
        }

        /// <summary>
        ///     Writes data to dbo.SQLPermissions.
        /// </summary>
        private static void WriteSqlPermission(DataTable newTable, SqlPermissionRecord permission, int session)
        {
            DataRow newRow = newTable.NewRow();

            newRow["SessionId"] = session;
            newRow["PermissionObjectId"] = permission.GetAceId();
            newRow["GrantorObjectId"] = permission.GetGrantorObjectId();
            // Grant-mask ints fill these four columns in order, and deny-mask ints fill the next
            // four. Columns without a matching int keep their default of 0.
            WriteSqlPermissionMask(newRow, new string[] { "GRANT", "REVOKE", "DENY", "WITH_GRANT_OPTION" }, permission.GetGrantMask());
            WriteSqlPermissionMask(newRow, new string[] { "GRANT_ADMIN", "REVOKE_ADMIN", "DENY_ADMIN", "WITH_GRANT_OPTION_ADMIN" }, permission.GetDenyMask());

            newTable.Rows.Add(newRow);
        }

        /// <summary>
        ///     Writes the sql permission values.
        /// </summary>
        /// <param name="row">Row to fill.</param>
        /// <param name="names">Row names.</param>
        /// <param name="values">Row values.</param>
        private static void WriteSqlPermissionMask(DataRow row, string[] names, int[] values)
        {
            int index = 0;
            foreach (var name in names)
            {
                // The loop stops at the shorter of the names and values arrays, so short masks are
                // allowed.
                if (index >= values.Length)
                    break;
                row[name] = values[index];
                index++;
            }
        }

        /// <summary>
        ///     Returns Conf Object type id.
        ///     Adds id to table if new
        /// </summary>
        /// <param name="confObjectType">Conf Object type name</param>
        /// <returns>Conf Object type id</returns>
        private int GetConfObjectType(string confObjectType)
        {
            // Type ids are cached for the lifetime of this manager, so the database is called only
            // the first time each name is seen. Lookups are case-sensitive, because this
            // dictionary uses the default comparer.
            if (!_confObjectTypes.ContainsKey(confObjectType))
            {
                _invokeInSessionCreationContext(() =>
                {
                    int id = _operator.AddObjectTypeReturnId(confObjectType);
                    _confObjectTypes.Add(confObjectType, id);
                });
            }
            return _confObjectTypes[confObjectType];
        }

        /// <summary>
        ///     Returns Conf Object Property Id.
        ///     Adds id to table if new
        /// </summary>
        /// <param name="p">Conf Object Property</param>
        /// <returns>Conf Object Property Id</returns>
        private int GetConfObjectPropertyId(IConfRepObjectProperty p)
        {
            int confObjectPropertyId;
            PropertyKey pair;
            // When there is no display name, the key holds only the original name. The comparer
            // treats a null name as equal only to another null name.
            if (string.IsNullOrEmpty(p.ObjectPropertyName))
            {
                pair = new PropertyKey(p.ObjectOriginalPropertyName);
            }
            else
            {
                pair = new PropertyKey(p.ObjectOriginalPropertyName, p.ObjectPropertyName);
            }

            if (!_confObjectProperties.TryGetValue(pair, out confObjectPropertyId))
            {
                _invokeInSessionCreationContext(() =>
                {
                    // The cache is filled inside the invoked action. The local value read on
                    // return relies on the invoker running the action before it returns.
                    confObjectPropertyId = _operator.AddObjectPropertyReturnId(p.ObjectOriginalPropertyName, p.ObjectPropertyName);
                    _confObjectProperties.Add(pair, confObjectPropertyId);
                });
            }
            return confObjectPropertyId;
        }

        /// <summary>
        ///     Returns Conf Object Computer Id.
        ///     Adds id to table if new
        /// </summary>
        /// <param name="computer">Computer name</param>
        /// <param name="item">Item name</param>
        /// <returns>Conf Object Computer Id</returns>
        private int GetConfObjectComputerId(string computer, string item)
        {
            // Computer names are cached case-insensitively. The item argument plays no part in the
            // lookup.
            if (!_confObjectComputers.ContainsKey(computer))
            {
                _invokeInSessionCreationContext(() =>
                {
                    int computerId = _operator.AddObjectComputerReturnId(computer, _objectPrimaryKeys.GetSessionId());
                    _confObjectComputers.Add(computer, computerId);
                });
            }

            return _confObjectComputers[computer];
        }

        /// <summary>
        ///     Returns Conf Object Item Id.
        ///     Adds id to table if new
        /// </summary>
        /// <param name="item">Item reference</param>
        /// <returns></returns>
        private int GetConfObjectItemId(string item)
        {
            // Item names are cached case-insensitively, so "A" and "a" share one database id.
            if (!_confObjectItems.ContainsKey(item))
            {
                _invokeInSessionCreationContext(() =>
                {
                    int itemId = _operator.AddItem(item, _objectPrimaryKeys.GetSessionId());
                    _confObjectItems.Add(item, itemId);
                });
            }

            return _confObjectItems[item];

        }

        /// <summary>
        /// Returns a unique temporary table name for the deployment group.
        /// </summary>
        private string GetZeroSessionGuid()
        {
            Guid deploymentgroup = _deploymentGroup;
            // Example: "_todelete_" followed by the deployment group in 32 hex digits, a dot, and
            // a fresh Guid in 32 hex digits. The new Guid makes every call return a different
            // name.
            return string.Format(CultureInfo.InvariantCulture, "_todelete_{0}.{1}",
                deploymentgroup.ToString("N"),
                Guid.NewGuid().ToString("N"));
        }

        /// <summary>
        /// Deletes items not contained in the specified list.
        /// </summary>
        /// <param name="actualItems">List of items that are actually should be present in the database.</param>
        /// <returns>Names of the deleted items.</returns>
        public ICollection<string> DeleteOldItems(ICollection<string> actualItems)
        {
            AssertSessionId();
            EnsureBulkInitialized();

            List<string> alreadyDeletedItems = new List<string>();

            // Remove items that are not in list from Session
            _invokeInSessionCreationContext(() =>
            {
                IDictionary<int, string> items = _operator.GetSessionItems(_objectPrimaryKeys.GetSessionId());

                // Item names are compared case-insensitively against the list. Every session item
                // not in the list is deleted and reported back.
                foreach (var item in items.Where(x => !actualItems.Contains(x.Value, StringComparer.OrdinalIgnoreCase)))
                {
                    _operator.DeleteItemName(_objectPrimaryKeys.GetSessionId(), item.Key, _fkInfo);
                    alreadyDeletedItems.Add(item.Value);
                }
            });

            return alreadyDeletedItems;
        }

        /// <summary>
        /// Changes hidden state of objects identified by item id and specified list of computer ids to new value.
        /// </summary>
        /// <param name="itemName">Name of an item.</param>
        /// <param name="computerNameList">List with computer names.</param>
        public void SwitchObjectsHiddenState(string itemName, ICollection<string> computerNameList)
        {
            AssertSessionId();

            //First we should get computer names, than ids (if required) from new computer table and write result into confobjects
            var computerIds = computerNameList.ToList().ConvertAll(x => GetConfObjectComputerId(x, itemName));
            using (var table = new ComputerIdTable(computerIds, this))
            {
                _invokeInSessionCreationContext(() =>
                {
                    string tableName = table.ExecuteCommand();
                    // The item id is resolved inside the invoked action, together with the
                    // hidden-state switch.
                    _operator.SwitchHiddenConfObjects2(_objectPrimaryKeys.GetSessionId(), GetConfObjectItemId(itemName), tableName);
                });
            }
        }

        /// <summary>
        /// Cleans up acl related tables.
        /// </summary>
        public void CleanupAclTables()
        {
            AssertSessionId();
            EnsureBulkInitialized();

            _invokeInSessionCreationContext(() =>
            {
                _operator.CleanupAclTables(_objectPrimaryKeys.GetSessionId());
            });
        }

        /// <summary>
        /// Cleans up group policy links related to specified anchor object.
        /// </summary>
        /// <param name="anchorObjectGuid">Guid of anchor object.</param>
        public void CleanupAnchors(string anchorObjectGuid)
        {
            AssertSessionId();
            EnsureBulkInitialized();
             
            _invokeInSessionCreationContext(() =>
            {
                _operator.CleanupAnchors(_objectPrimaryKeys.GetSessionId(), anchorObjectGuid);
            });
        }

        /// <summary>
        /// Cleans up group policy links related to well-known anchor object.
        /// </summary>
        public void CleanupWellknownAnchors()
        {
            // This builds the same ObjectGUID string that WriteAclAnchor assigns, so it targets
            // the anchors written by that method.
            CleanupAnchors("00000000-0000-0000-0000-" + Guid.Empty.ToString("N"));
        }

        /// <summary>
        /// Updates the session's DateTime.
        /// </summary>
        /// <param name="sessionDateTime">Time to store.</param>
        public void UpdateSessionDateTime(DateTime sessionDateTime)
        {
            AssertSessionId();
            _invokeInSessionCreationContext(() =>
            {
                _operator.UpdateSessionDateTime(_objectPrimaryKeys.GetSessionId(), sessionDateTime);
            });
        }

        /// <summary>
        /// Deletes objects identified by item id and list of computer ids that were not present
        /// in the last time update but becaequal now.
        /// </summary>
        /// <param name="itemName">Name of the item.</param>
        /// <param name="exclude">If equals to true, then operations is performed to anything apart from the specified computers,
        /// on the other hand it will affect only the specified computers.</param>
        /// <param name="computerNameList">List with computer names.</param>
        /// <param name="hidden">If true, then deletes hidden objects, otherwise not hidden.</param>
        private void DoDeleteObjects(string itemName, bool exclude, ICollection<string> computerNameList, bool hidden)
        {
            AssertSessionId();
            EnsureBulkInitialized();
            //FirstWe should get computer names, then ids from computer table
            using (var table = new ComputerIdTable(computerNameList.ToList().ConvertAll(x => GetConfObjectComputerId(x, itemName)), this))
            {
                _invokeInSessionCreationContext(() =>
                {
                    string tableName = table.ExecuteCommand();
                    if (hidden)
                    {
                        _operator.DeleteHiddenConfObjects(_objectPrimaryKeys.GetSessionId(), GetConfObjectItemId(itemName), exclude, tableName, _fkInfo);
                    }
                    else
                    {
                        _operator.DeleteConfObjects(_objectPrimaryKeys.GetSessionId(), GetConfObjectItemId(itemName), exclude, tableName, _fkInfo);
                    }
                });
            }
        }

        /// <summary>
        /// Finish calculating ParentId of confrep objects.
        /// </summary>
        /// <param name="itemName">ItemName.</param>
        /// <param name="computerNameList">List of computers.</param>
        /// <param name="hidden">If true, then handles hidden objects.</param>
        public void FinishParentId(string itemName, ICollection<string> computerNameList, bool hidden)
        {
            AssertSessionId();
            EnsureBulkInitialized();

            //First we should get computer names, than ids (if required) from new computer table
            using (var table = new ComputerIdTable(computerNameList.ToList().ConvertAll(x => GetConfObjectComputerId(x, itemName)), this))
            {
                _invokeInSessionCreationContext(() =>
                {
                    string tableName = table.ExecuteCommand();

                    _operator.FinishParentIdObjectsWithComputerId(_objectPrimaryKeys.GetSessionId(), GetConfObjectItemId(itemName), hidden, tableName);
                });
            }
        }

        /// <summary>
        /// Deletes objects identified by item id and list of computer ids that were not present
        /// in the last time update but becaequal now.
        /// </summary>
        /// <param name="itemName">Name of the item.</param>
        /// <param name="exclude">If equals to true, then operations is performed to anything apart from the specified computers,
        /// on the other hand it will affect only the specified computers.</param>
        /// <param name="computerNameList">List with computer names.</param>
        public void DeleteObjects(string itemName, bool exclude, ICollection<string> computerNameList)
        {
            DoDeleteObjects(itemName, exclude, computerNameList, false);
        }

        /// <summary>
        /// Deletes objects identified by item id and list of computer ids that were not present
        /// in the last time update but becaequal now.
        /// </summary>
        /// <param name="itemName">Name of the item.</param>
        /// <param name="exclude">If equals to true, then operations is performed to anything apart from the specified computers,
        /// on the other hand it will affect only the specified computers.</param>
        /// <param name="computerNameList">List with computer names.</param>
        public void DeleteHiddenObjects(string itemName, bool exclude, ICollection<string> computerNameList)
        {
            DoDeleteObjects(itemName, exclude, computerNameList, true);
        }

        /// <summary>
        /// Writes acl anchor object.
        /// </summary>
        /// <param name="itemName">Item name of an AD container.</param>
        /// <param name="computerName">Host computer name.</param>
        /// <returns>That object's id in dbo.ConfObjects.</returns>
        public int WriteAclAnchor(string itemName, string computerName)
        {
            ConfRepComputerObject2 cro = new ConfRepComputerObject2();
            cro.ComputerName = computerName;
            cro.Hidden = true;
            cro.Item = new ConfRepItem(itemName);
            // This fixed ObjectGUID is the value CleanupWellknownAnchors looks for. Changing one
            // of them requires changing the other.
            cro.ObjectGUID = "00000000-0000-0000-0000-" + Guid.Empty.ToString("N");
            cro.ObjectType = "RamaBPA anchor";
            
            // The anchor gets its id from the Increment sequence and is buffered like any other
            // object, so it reaches the database only on a later flush.
            return Write(new ConfRepObjectValue2(cro, new IConfRepObjectPropertyValue[] { }));
        }

        /// <summary>
        /// Switches ids from computer1 to computer2 or back.
        /// </summary>
        /// <param name="itemName">Name of in an item.</param>
        /// <param name="hidden">If true, then operates with hidden objects.</param>
        /// <param name="computerName1">Computer's name.</param>
        /// <param name="computerName2">Computer's name.</param>
        public void SwitchComputerId(string itemName, bool hidden, string computerName1, string computerName2)
        {
            AssertSessionId();
            _invokeInSessionCreationContext(() =>
            {
                int itemId = GetConfObjectItemId(itemName);
                // Both computer ids are fetched from the database directly, bypassing and not
                // updating the _confObjectComputers cache.
                int computerId1 = _operator.AddObjectComputerReturnId(computerName1, _objectPrimaryKeys.GetSessionId());
                int computerId2 = _operator.AddObjectComputerReturnId(computerName2, _objectPrimaryKeys.GetSessionId());
                _operator.SwitchComputerId(_objectPrimaryKeys.GetSessionId(), itemId, hidden, computerId1, computerId2);
            });
        }

        /// <summary>
        /// Cleans up internal computers.
        /// </summary>
        public void CleanUpComputers()
        {
            // The cache is cleared, so later lookups ask the database again instead of returning
            // ids for computers that were cleaned up.
            this._confObjectComputers.Clear();
            this._operator.CleanUpComputers(_objectPrimaryKeys.GetSessionId());
        }

        #region Asserts

        /// <summary>
        /// Verify if session Id has been initialized
        /// </summary>
        private void AssertSessionId()
        {
            // -1 is the initial session id, and it is also the value that marks a failed session
            // lookup.
            if (_objectPrimaryKeys.GetSessionId() == -1)
                throw new InvalidOperationException("No session Id has been initialized or created");
        }

        /// <summary>
        /// Checks whether the object and property value ids are still below the allowed maximum.
        /// </summary>
        private void AssertInsertionMode()
        {
            // A negative limit turns the check off. Otherwise, both the object id sequence and the
            // property-value id sequence must stay strictly below the limit.
            if (_maxIdExclusive >= 0)
            {
                if (_objectPrimaryKeys.GetObjectsMaxId() >= _maxIdExclusive)
                    throw new DatabaseIdExceededException(_objectPrimaryKeys.GetObjectsMaxId(), _maxIdExclusive, "ConfigurationId");
                if (_objectPrimaryKeys.GetPropertyValuesMaxId() >= _maxIdExclusive)
                    throw new DatabaseIdExceededException(_objectPrimaryKeys.GetPropertyValuesMaxId(), _maxIdExclusive, "ConfObjectPropetyId");
            }
        }

        #endregion

        #region Dispose pattern

        /// <summary>
        ///     Dispose pattern
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        ///     Semi Disposable pattern
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // The connection is closed only on explicit disposal. The wait registration and the
            // security context are released on both paths.
            if (disposing)
            {
                DisposeOperator();
            }

            //cleanup
            if (_waitHandle != null)
                _waitHandle.Unregister(null);
            if (_invokingActionSecurityContext != null)
                _invokingActionSecurityContext.Dispose();
        }

        private void DisposeOperator()
        {
            try
            {
                // Errors while closing are logged and not rethrown, so disposal and constructor
                // cleanup can finish.
                if (_operator != null)
                    _operator.CloseConnection();
            }
            catch (Exception ex)
            {
                this._logger.TraceError(Resources.Exception_DBCloseConnection, ex);
            }
        }

        #endregion

        #endregion

        #region IDatabaseBulkDataManager Members

        /// <summary>
        ///     Makes the bulk initiator start the bulk operation if required.
        /// </summary>
        private void EnsureBulkInitialized()
        {
            // The initiator decides whether InitBulkOperation really runs, so repeated calls
            // before every write are expected.
            _initiator.InitBulk(InitBulkOperation);
        }

        /// <summary>
        ///     Starts bulk operation in session creation context.
        /// </summary>
        private void InitBulkOperation()
        {
            _invokeInSessionCreationContext(ReopenConnection);
        }

        /// <summary>
        ///     Finishes the bulk operation.
        /// </summary>
        public void FinishBulk()
        {
            // Ending goes through the initiator as well, which pairs it with the start in
            // EnsureBulkInitialized.
            _initiator.DeinitBulk(EndBulkOperation);
        }

        /// <summary>
        ///     Ends bulk operation in session creation context.
        /// </summary>
        private void EndBulkOperation()
        {
            _invokeInSessionCreationContext(ResetConnection);
        }

        /// <summary>
        ///     Initializes bulk operation on the database operator
        /// </summary>
        private void ReopenConnection()
        {
            _operator.InitBulkOperation2();
        }

        /// <summary>
        ///     Ends bulk operation on the database operator
        /// </summary>
        private void ResetConnection()
        {
            _operator.EndBulkOperation2();
        }

        /// <summary>
        ///     Writes data to Database
        /// </summary>
        /// <param name="dataTables"></param>
        /// <param name="affectedTables"></param>
        private void WriteDataToDatabase(DataTable[] dataTables, string[] affectedTables)
        {
            SqlConnection connection = null;
            try
            {
                // Each write opens its own SqlConnection inside the invoked context, and the same
                // context is used for disposal. The bulk copy itself runs on the caller's thread.
                _invokeInSessionCreationContext(() =>
                {
                    // Establish the connection for this operation.
                    connection = new SqlConnection(_connStr);
                    IOpenConnectionOperation operation = new TimeoutOpenSqlConnection(connection, _connectionTimeoutSeconds, _logger, _cancellationToken);
                    operation.Open();
                });
                _bulkCopy.WriteToDatabase(connection, dataTables, affectedTables, _cancellationToken);
            }
            finally
            {
                // The connection is disposed even when opening or the bulk copy throws.
                if (connection != null)
                    _invokeInSessionCreationContext(() => connection.Dispose());
            }

            // Row totals are added per table name only after a successful write. Temporary tables
            // are counted under their generated names.
            for (int i = 0; i < dataTables.Length; i++)
            {
                string tableName = affectedTables[i];
                long rowCount = dataTables[i].Rows.Count;
                if (!tableRows.ContainsKey(tableName))
                {
                    tableRows[tableName] = rowCount;
                }
                else
                {
                    tableRows[tableName] += rowCount;
                }
            }
        }
        
        /// <summary>
        ///     Adds a new session into ConfSessions table
        /// </summary>
        /// <returns>Created session</returns>
        public IConfRepSession InitializeSession(DateTime sessionTime, bool isZeroSession)
        {
            // The id counters are reset to -1, so the first Increment id in the new session is 0.
            _objectPrimaryKeys.SetObjectsMaxId(-1);
            _objectPrimaryKeys.SetPropertyValuesMaxId(-1);

            _invokeInSessionCreationContext(() =>
            {
                ConfRepSession session = new ConfRepSession();
                session.SessionDate = sessionTime;
                session.ZeroSession = isZeroSession;
                _objectPrimaryKeys.SetSessionId(_operator.AddSessionReturnId(session, _dbServerName, _maximumConfRepId, _deploymentGroup));
            });

            // A session id of -1 after the call means no session was created.
            if (_objectPrimaryKeys.GetSessionId() == -1)
                throw new ArgumentOutOfRangeException("_deploymentGroup", Resources.TheDatabaseSessionInitializationFailed);

            return new ConfRepSession()
            {
                SessionDate = sessionTime,
                SessionId = _objectPrimaryKeys.GetSessionId(),
                ZeroSession = isZeroSession
            };
        }

        /// <summary>
        ///     Initialize session of zero-session incremental update. All new data will be written into the main zero session.
        /// </summary>
        public IConfRepSession InitializeZeroSessionIncrementalUpdate(DateTime updateDateTime)
        {
            _invokeInSessionCreationContext(() =>
            {
                _objectPrimaryKeys.SetSessionId(_operator.GetZeroSessionId(_dbServerName, _maximumConfRepId, _deploymentGroup));
                // The counters continue from the highest ids already stored in the zero session,
                // so new objects do not reuse existing ids.
                _objectPrimaryKeys.SetObjectsMaxId(_operator.GetObjectsMaxIds(_objectPrimaryKeys.GetSessionId()));
                _objectPrimaryKeys.SetPropertyValuesMaxId(_operator.GetPropertyValuesMaxIds(_objectPrimaryKeys.GetSessionId()));
            });

            // The snapshot is taken after the counters are loaded. ObjectCount then reports only
            // objects added from this point on.
            _zeroObjectPrimaryKeys = (SessionCounters)_objectPrimaryKeys.Clone();

            // When there is no zero session yet, a new zero session is created, and that resets
            // the counters to -1.
            if (_objectPrimaryKeys.GetSessionId() == -1)
                return this.InitializeSession(updateDateTime, true);

            // The id limit is checked against the loaded maxima before any writes start.
            this.AssertInsertionMode();
            return new ConfRepSession()
            {
                SessionDate = updateDateTime,
                SessionId = _objectPrimaryKeys.GetSessionId(),
                ZeroSession = true
            };
        }

        /// <summary>
        /// Prepares session for import to the zero session that is likely already to have items.
        /// </summary>
        public IConfRepSession InitializeZeroSessionIncrementalReupload()
        {
            // The counters are reset, so ids for the reupload start at 0 even though the zero
            // session may already contain rows.
            _objectPrimaryKeys.SetObjectsMaxId(-1);
            _objectPrimaryKeys.SetPropertyValuesMaxId(-1);

            _invokeInSessionCreationContext(() =>
            {
                _objectPrimaryKeys.SetSessionId(_operator.GetZeroSessionId(_dbServerName, _maximumConfRepId, _deploymentGroup));
            });

            // Unlike the incremental update, a missing zero session is an error here and is not
            // created.
            if (_objectPrimaryKeys.GetSessionId() == -1)
                throw new ArgumentOutOfRangeException("_deploymentGroup", Resources.TheDatabaseSessionInitializationFailed);

            return new ConfRepSession()
            {
                SessionId = _objectPrimaryKeys.GetSessionId(),
                ZeroSession = true
            };
        }

        /// <summary>
        /// Gets count of products that have zero session.
        /// </summary>
        public int GetProductZeroSessionCount()
        {
            int result = 0;
            _invokeInSessionCreationContext(() =>
            {
                result = _operator.GetZeroSessionCount(_maximumConfRepId);
            });
            return result;
        }

        /// <summary>
        /// Gets count of objects in zero session.
        /// </summary>
        public int GetZeroSessionObjectsCount()
        {
            int result = 0;
            _invokeInSessionCreationContext(() =>
            {
                result = _operator.GetConfObjectsCount(_deploymentGroup);
            });
            return result;
        }

        #endregion

        #region Nested types

        /// <summary>
        ///     Subject membership record.
        /// </summary>
        private sealed class MembershipRecord
        {
            private Guid memberId;
            private Guid groupId;

            public Guid GetMemberId()
            {
                return memberId;
            }

            public void SetMemberId(Guid value)
            {
                memberId = value;
            }

            public Guid GetGroupId()
            {
                return groupId;
            }

            public void SetGroupId(Guid value)
            {
                groupId = value;
            }
        }

        /// <summary>
        ///     Sql permission record.
        /// </summary>
        private sealed class SqlPermissionRecord
        {
            private int aceId;
            private int grantorObjectId;
            private int[] grantMask;
            private int[] denyMask;

            public int GetAceId()
            {
                return aceId;
            }

            public void SetAceId(int value)
            {
                aceId = value;
            }

            public int GetGrantorObjectId()
            {
                return grantorObjectId;
            }

            public void SetGrantorObjectId(int value)
            {
                grantorObjectId = value;
            }

            public int[] GetGrantMask()
            {
                return grantMask;
            }

            public void SetGrantMask(int[] value)
            {
                grantMask = value;
            }

            public int[] GetDenyMask()
            {
                return denyMask;
            }

            public void SetDenyMask(int[] value)
            {
                denyMask = value;
            }
        }

        /// <summary>
        ///     Object risk record.
        /// </summary>
        private sealed class RiskAssessmentRecord
        {
            private int objectId;
            private int raReportId;

            public int GetObjectId()
            {
                return objectId;
            }

            public void SetObjectId(int value)
            {
                objectId = value;
            }

            public int GetRaReportId()
            {
                return raReportId;
            }

            public void SetRaReportId(int value)
            {
                raReportId = value;
            }
        }

        /// <summary>
        ///     Temporary table with sql permission texts.
        /// </summary>
        private sealed class SqlPermissionTextTable : TableBuilder
        {
            private ICollection<SqlPermissionTextInfo> permissions;

            public SqlPermissionTextTable(ICollection<SqlPermissionTextInfo> permissions, BulkDataManager owner) : base(owner)
            {
                // The input is copied, so changes the caller makes after construction do not
                // affect the table contents.
                this.permissions = new List<SqlPermissionTextInfo>(permissions);
            }

            public override string ExecuteCommand()
            {
                owner.AssertSessionId();
                table = owner.GetSqlPermissionTextsTable();
                foreach (SqlPermissionTextInfo permission in permissions)
                {
                    // A mask of more than four ints is rejected, because only Mask1 to Mask4
                    // exist. Shorter masks are padded with 0.
                    if (permission.Mask.Length > 4)
                        throw new ArgumentOutOfRangeException("mask", permission.Mask.Length, permission.PermissionName);

                    DataRow row = table.NewRow();
                    row["CompactCode"] = permission.CompactCode;
                    row["PermissionName"] = permission.PermissionName;
                    row["Mask1"] = permission.Mask.Length > 0 ? permission.Mask[0] : 0;
                    row["Mask2"] = permission.Mask.Length > 1 ? permission.Mask[1] : 0;
                    row["Mask3"] = permission.Mask.Length > 2 ? permission.Mask[2] : 0;
                    row["Mask4"] = permission.Mask.Length > 3 ? permission.Mask[3] : 0;
                    table.Rows.Add(row);
                }

                // The rows are built first, then the table is created in the database. tableFilled
                // is set before the upload, so disposal drops the table even if the upload fails.
                SetTableName(owner.GetZeroSessionGuid());
                owner._operator.CreateTableSqlPermissionTexts(GetTableName());
                tableFilled = true;
                table.TableName = GetTableName();
                owner.WriteDataToDatabase(new DataTable[] { table }, new string[] { GetTableName() });
                return GetTableName();
            }
        }

        /// <summary>
        ///     Comparer of property keys.
        /// </summary>
        private sealed class PermissionKeyComparer : IEqualityComparer<PropertyKey>
        {
            public bool Equals(PropertyKey x, PropertyKey y)
            {
                // Original names compare ordinally and ignore case. Display names compare ignoring
                // case under the current culture.
                if (!StringComparer.OrdinalIgnoreCase.Equals(x.GetOriginalName(), y.GetOriginalName()))
                    return false;

                // Two null display names are equal. A null display name never equals a non-null
                // one.
                if (x.GetName() == null && y.GetName() == null)
                    return true;

                return x.GetName() != null && y.GetName() != null && StringComparer.CurrentCultureIgnoreCase.Equals(x.GetName(), y.GetName());
            }

            public int GetHashCode(PropertyKey obj)
            {
                // The hash uses the same comparers as Equals, so keys that are equal always hash
                // equally.
                int hash = StringComparer.OrdinalIgnoreCase.GetHashCode(obj.GetOriginalName());
                if (obj.GetName() != null)
                    hash ^= StringComparer.CurrentCultureIgnoreCase.GetHashCode(obj.GetName());
                return hash;
            }
        }

        /// <summary>
        ///     Session id and maximum ids of the session.
        /// </summary>
        private sealed class SessionCounters : ICloneable
        {
            /// <summary>
            /// -1 in every counter means "not initialized". AssertSessionId and the first Increment
            /// id both depend on this.
            /// </summary>
            private int sessionId = -1;
            private int objectsMaxId = -1;
            private int propertyValuesMaxId = -1;

            public int GetSessionId()
            {
                return sessionId;
            }

            public void SetSessionId(int value)
            {
                sessionId = value;
            }

            public int GetObjectsMaxId()
            {
                return objectsMaxId;
            }

            public void SetObjectsMaxId(int value)
            {
                objectsMaxId = value;
            }

            public int GetPropertyValuesMaxId()
            {
                return propertyValuesMaxId;
            }

            public void SetPropertyValuesMaxId(int value)
            {
                propertyValuesMaxId = value;
            }

            public object Clone()
            {
                // A shallow copy is enough, because all fields are ints.
                return MemberwiseClone();
            }
        }

        /// <summary>
        ///     Configuration object waiting to be written.
        /// </summary>
        private sealed class ObjectRecord
        {
            internal IConfRepObjectValue2 objectValue;
            internal bool parentImported;
            /// <summary>
            /// Both ids start at -1. parentId keeps -1 when a record has no parent.
            /// </summary>
            internal int objectId = -1;
            internal int parentId = -1;
        }

        /// <summary>
        ///     Temporary table with computer ids.
        /// </summary>
        private sealed class ComputerIdTable : TableBuilder
        {
            private ICollection<int> computerIds;

            public ComputerIdTable(ICollection<int> computerIds, BulkDataManager owner) : base(owner)
            {
                // The ids are copied when the builder is created, so the list is fixed before
                // ExecuteCommand runs.
                this.computerIds = new List<int>(computerIds);
            }

            public override string ExecuteCommand()
            {
                owner.AssertSessionId();
                table = owner.GetComputerIdTable();
                foreach (int computerId in computerIds)
                {
                    DataRow row = table.NewRow();
                    row["ComputerId"] = computerId;
                    table.Rows.Add(row);
                }

                // Each call gets a fresh temporary table name. The table is created before it is
                // filled, and it is marked for dropping before the upload.
                SetTableName(owner.GetZeroSessionGuid());
                owner._operator.CreateTableComputerIds(GetTableName());
                tableFilled = true;
                table.TableName = GetTableName();
                owner.WriteDataToDatabase(new DataTable[] { table }, new string[] { GetTableName() });
                return GetTableName();
            }
        }

        /// <summary>
        ///     Base class for temporary tables filled in the database.
        /// </summary>
        private abstract class TableBuilder : IDisposable
        {
            protected BulkDataManager owner;
            private string tableName;
            protected DataTable table;
            protected bool tableFilled;
            private bool disposed;

            public abstract string ExecuteCommand();

            public TableBuilder(BulkDataManager owner)
            {
                this.owner = owner;
            }

            public string GetTableName()
            {
                return tableName;
            }

            protected void SetTableName(string value)
            {
                tableName = value;
            }

            protected virtual void ReleaseResources(bool disposing)
            {
                // The guard makes Dispose idempotent, so the temporary table is dropped at most
                // once.
                if (disposed)
                    return;

                if (disposing && table != null)
                    table.Dispose();

                try
                {
                    // The table is dropped only if it was created, and any exception is swallowed
                    // so that disposal never throws.
                    if (tableFilled)
                        owner.DropTempTable(GetTableName());
                }
                catch (Exception)
                {
                }

                disposed = true;
            }

            public void Dispose()
            {
                ReleaseResources(true);
            }
        }

        /// <summary>
        ///     Temporary table with computer names.
        /// </summary>
        private sealed class ComputerNameTable : TableBuilder
        {
            private ICollection<string> computerNames;

            public ComputerNameTable(ICollection<string> computerNames, BulkDataManager owner) : base(owner)
            {
                // The names are copied when the builder is created, so later changes to the
                // caller's collection have no effect.
                this.computerNames = new List<string>(computerNames);
            }

            public override string ExecuteCommand()
            {
                owner.AssertSessionId();
                table = owner.GetComputerNameTable();
                foreach (string computerName in computerNames)
                {
                    DataRow row = table.NewRow();
                    row["ComputerName"] = computerName;
                    table.Rows.Add(row);
                }

                // This follows the same order as the other builders: fresh name, create the table,
                // mark it for dropping, then upload.
                SetTableName(owner.GetZeroSessionGuid());
                owner._operator.CreateTableComputerNames(GetTableName());
                tableFilled = true;
                table.TableName = GetTableName();
                owner.WriteDataToDatabase(new DataTable[] { table }, new string[] { GetTableName() });
                return GetTableName();
            }
        }

        /// <summary>
        ///     Original and display name of an object property.
        /// </summary>
        private sealed partial class PropertyKey
        {
            private readonly string originalName;
            private readonly string name;

            public PropertyKey(string originalName, string name)
            {
                this.originalName = originalName;
                this.name = name;
            }

            public string GetOriginalName()
            {
                return originalName;
            }

            public string GetName()
            {
                return name;
            }
        }

        /// <summary>
        ///     Security ACL waiting to be written.
        /// </summary>
        private sealed class SecurityAclRecord
        {
            internal IConfRepSecurityValue2 aclValue;
            internal Guid aclId;
            internal bool isExistingAcl;
        }

        /// <summary>
        ///     Kinds of bulk tables.
        /// </summary>
        private enum TableKind
        {
            ConfObjects = 0,
            ConfPropertyValues = 1,
            ConfSecurityACL = 2,
            ConfSecurityObjects = 3,
            SubjectOnObjectPermissions = 4,
            ConfSubjectMembership = 5,
            ConfObjectsRisks = 6,
            ConfObjectMainProperties = 7,
            SQLPermissions = 8,
        }

        /// <summary>
        ///     Object to ACL link waiting to be written.
        /// </summary>
        private sealed class SubjectPermissionRecord
        {
            internal int objectId;
            internal Guid aclId;
            internal bool inherited;
        }

        #endregion
    }
}
