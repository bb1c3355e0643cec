/*
 * Adds a retry layer over a database operator: each overridden operation hands a closure to a
 * RetryPolicy, together with a cancellation token and the operation's name, and the closure calls
 * the inherited implementation. Control goes from a public override to a wrapper, into the
 * policy's Execute, then to a private helper or inline lambda that calls the base method
 * non-virtually. The policy and token are fixed at construction and shared by every call. Typed
 * wrappers pass results out of the retried closure through captured locals, since each closure
 * handed to Execute returns nothing.
 */
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using Ellavan.Common.SitLib.Utils;

/// <summary>
/// Sealed, so these overrides are the last layer; any DatabaseOperator member not overridden here
/// runs its inherited implementation directly, outside _exceptionHandler.
/// </summary>
internal sealed class ReportingDatabaseOperator : DatabaseOperator
{
    /// <summary>
    /// Runs every wrapped operation; on each call it receives the closure, CancellationToken and
    /// the operation name.
    /// </summary>
    private readonly RetryPolicy _exceptionHandler;
    protected readonly ITraceLogger TraceLogger;
    /// <summary>
    /// Set once in the constructor and handed to _exceptionHandler.Execute on every wrapped call.
    /// </summary>
    protected readonly ICancellationToken CancellationToken;

    /// <summary>
    /// Server, database name, page size and the integer plan id go to the base class; only the
    /// policy and the token are stored here.
    /// </summary>
    public ReportingDatabaseOperator(string databaseServer, string databaseName, int pageSize, int monitoringPlanId, RetryPolicy exceptionHandler, ICancellationToken cancellationToken)
        : base(databaseServer, databaseName, pageSize, monitoringPlanId)
    {
        _exceptionHandler = exceptionHandler;
        CancellationToken = cancellationToken;
    }

    #region Wrappers

    /// <summary>
    /// Common path for every action override. operationName is evaluated in the calling override
    /// before this method runs, so it holds the override's own name, for example "DeleteSession",
    /// not the name of the lambda.
    /// </summary>
    private void WrapperVoid(Action operation, string operationName)
    {
        _exceptionHandler.Execute(operation, CancellationToken, operationName);
    }

    /// <summary>
    /// Runs a value-returning operation under the policy by assigning its result to a captured
    /// local inside an action closure. If Execute returns without any run of the closure
    /// completing, the caller gets default(T), for example 0 for int or null for a reference type.
    /// </summary>
    private T WrapperTyped<T>(Func<T> operation, string operationName)
    {
        T result = default(T);
        _exceptionHandler.Execute(() => { result = operation(); }, CancellationToken, operationName);
        return result;
    }

    /// <summary>
    /// The List&lt;T&gt; copy enumerates the whole sequence inside the closure, so a lazily
    /// produced sequence is read while the policy is still running the call, and the caller gets a
    /// materialised list rather than a deferred query. The result is null, not an empty list, if no
    /// run of the closure completes.
    /// </summary>
    private IEnumerable<T> WrapperTypedList<T>(Func<IEnumerable<T>> operation, string operationName)
    {
        IEnumerable<T> result = null;
        _exceptionHandler.Execute(
            () => { result = new List<T>(operation()); }, CancellationToken, operationName);
        return result;
    }

    #endregion

    #region Action methods

    public override void DeleteSession(IConfRepSession confRepSession, bool hasIds, string parentMethodName, int saveChangesPageSize, Guid monitoringPlanId)
    {
        // The lambda goes through a private helper that calls base.DeleteSession; calling
        // DeleteSession itself here would dispatch virtually back into this override and recurse
        // without end. The other action overrides follow the same pattern.
        WrapperVoid(() => { DeleteSessionWithFaultHandling(confRepSession, hasIds, parentMethodName, saveChangesPageSize, monitoringPlanId); }, MethodBase.GetCurrentMethod().Name);
    }

    public override void DeleteZeroSession(string parentMethodName, int sessionId, Guid monitoringPlanId)
    {
        WrapperVoid(() => { DeleteZeroSessionWithFaultHandling(parentMethodName, sessionId, monitoringPlanId); }, MethodBase.GetCurrentMethod().Name);
    }

    public override void InitBulkOperation2()
    {
        // Calls base directly inside the lambda instead of through a helper; the effect is the
        // same non-virtual call to the inherited method.
        WrapperVoid(() => { base.InitBulkOperation2(); }, MethodBase.GetCurrentMethod().Name);
    }

    public override void EndBulkOperation2()
    {
        // The helper used here has no DebuggerHidden attribute, so a debugger can stop inside it,
        // unlike most of the other helpers.
        WrapperVoid(() => { EndBulkOperation2WithFaultHandling(); }, MethodBase.GetCurrentMethod().Name);
    }

    public override void DeleteItemName(int equalItemsCountLimit, int deleteOwnItemsOnCreationTimeoutInMinutes, AclForeignKeyInfo aclForeignKeyInfo)
    {
        WrapperVoid(() => { DeleteItemNameWithFaultHandling(equalItemsCountLimit, deleteOwnItemsOnCreationTimeoutInMinutes, aclForeignKeyInfo); }, MethodBase.GetCurrentMethod().Name);
    }

    public override void DeleteHiddenConfObjects(int firstRowId, int lastRowId, bool isForScanningSession, string sessionCreationUTCDateTime, AclForeignKeyInfo aclForeignKeyInfo)
    {
        WrapperVoid(() => { DeleteHiddenConfObjectsWithFaultHandling(firstRowId, lastRowId, isForScanningSession, sessionCreationUTCDateTime, aclForeignKeyInfo); }, MethodBase.GetCurrentMethod().Name);
    }

    public override void DeleteConfObjects(int firstIdValue, int nextIdValue, bool calculateComputerAndName, string objectsSessionCreationUTCDateTime, AclForeignKeyInfo aclForeignKeyInfo)
    {
        WrapperVoid(() => { DeleteConfObjectsWithFaultHandling(firstIdValue, nextIdValue, calculateComputerAndName, objectsSessionCreationUTCDateTime, aclForeignKeyInfo); }, MethodBase.GetCurrentMethod().Name);
    }

    public override void CleanupAclTables(int prodMonitoringPlanId)
    {
        WrapperVoid(() => { CleanupAclTablesWithFaultHandling(prodMonitoringPlanId); }, MethodBase.GetCurrentMethod().Name);
    }

    public override void CleanupAnchors(int prodMonitoringPlanId, string v710SpecificConfSessionObjTable_Id)
    {
        WrapperVoid(() => { CleanupAnchorsWithFaultHandling(prodMonitoringPlanId, v710SpecificConfSessionObjTable_Id); }, MethodBase.GetCurrentMethod().Name);
    }

    public override void CleanUpComputers(int monitoringPlanId)
    {
        WrapperVoid(() => { CleanUpComputersWithFaltHandling(monitoringPlanId); }, MethodBase.GetCurrentMethod().Name);
    }

    public override void CreateTableComputerIds(string tableName)
    {
        WrapperVoid(() => { CreateTableComputerIdsWithFaultHandling(tableName); }, MethodBase.GetCurrentMethod().Name);
    }

    public override void CreateTableComputerNames(string tableName)
    {
        WrapperVoid(() => { CreateTableComputerNamesWithFaultHandling(tableName); }, MethodBase.GetCurrentMethod().Name);
    }

    public override void DropTempTable(string tableName)
    {
        WrapperVoid(() => { DropTempTableWithFaultHandling(tableName); }, MethodBase.GetCurrentMethod().Name);
    }

    public override void FinishParentIdObjectsWithComputerId(int startRowId, int nextRowId, bool calculateComputerAndName, string objectsSessionCreationUTCDateTime)
    {
        WrapperVoid(() => { FinishParentIdObjectsWithComputerIdWithFaultHandling(startRowId, nextRowId, calculateComputerAndName, objectsSessionCreationUTCDateTime); }, MethodBase.GetCurrentMethod().Name);
    }

    public override void SwitchHiddenConfObjects2(int monitoringPlanId, int limit, string tempHiddenObjTable)
    {
        // The policy receives "SwitchHiddenConfObjects2" as the operation name, while the helper
        // it calls drops the trailing 2; both end at base.SwitchHiddenConfObjects2.
        WrapperVoid(() => { SwitchHiddenConfObjectsWithFaultHandling(monitoringPlanId, limit, tempHiddenObjTable); }, MethodBase.GetCurrentMethod().Name);
    }

    public override void UpdateSessionDateTime(int sessionId, DateTime dateTime)
    {
        WrapperVoid(() => { UpdateSessionDateTimeWithFaultHandling(sessionId, dateTime); }, MethodBase.GetCurrentMethod().Name);
    }

    public override void UpdateSessionsNames(string sessionName, Guid monitoringPlanId)
    {
        WrapperVoid(() => { UpdateSessionsNamesWithFaultHandling(sessionName, monitoringPlanId); }, MethodBase.GetCurrentMethod().Name);
    }

    /// <summary>
    /// A lambda cannot capture an out parameter, so the lookup writes into the local id2, and that
    /// value is copied to id once the policy returns. If no run of the closure completes, the
    /// method returns false with id 0, taken from the initial values.
    /// </summary>
    public override bool TryGetItem(string tableName, int monitoringPlanId, out int id)
    {
        int id2 = 0;
        var result = false;

        // The operation name is taken here, in TryGetItem, so the policy sees "TryGetItem" rather
        // than the helper's name.
        WrapperVoid(() => { result = TryGetItemWithFaultHandling(tableName, monitoringPlanId, out id2); }, MethodBase.GetCurrentMethod().Name);
        id = id2;

        return result;
    }

    #endregion

    #region WithFaultHandling methods

    /// <summary>
    /// DebuggerHidden makes the debugger skip this method when stepping and ignore breakpoints in
    /// it. Each helper in this region only forwards its arguments unchanged to the base method of
    /// the same operation.
    /// </summary>
    [DebuggerHidden]
    private void DeleteSessionWithFaultHandling(IConfRepSession confRepSession, bool hasIds, string parentMethodName, int saveChangesPageSize, Guid monitoringPlanId)
    {
        base.DeleteSession(confRepSession, hasIds, parentMethodName, saveChangesPageSize, monitoringPlanId);
    }

    [DebuggerHidden]
    private void DeleteZeroSessionWithFaultHandling(string parentMethodName, int sessionId, Guid monitoringPlanId)
    {
        base.DeleteZeroSession(parentMethodName, sessionId, monitoringPlanId);
    }

    private void EndBulkOperation2WithFaultHandling()
    {
        base.EndBulkOperation2();
    }

    [DebuggerHidden]
    private void DeleteItemNameWithFaultHandling(int equalItemsCountLimit, int deleteOwnItemsOnCreationTimeoutInMinutes, AclForeignKeyInfo aclForeignKeyInfo)
    {
        base.DeleteItemName(equalItemsCountLimit, deleteOwnItemsOnCreationTimeoutInMinutes, aclForeignKeyInfo);
    }

    [DebuggerHidden]
    private void DeleteHiddenConfObjectsWithFaultHandling(int firstRowId, int lastRowId, bool isForScanningSession, string sessionCreationUTCDateTime, AclForeignKeyInfo aclForeignKeyInfo)
    {
        base.DeleteHiddenConfObjects(firstRowId, lastRowId, isForScanningSession, sessionCreationUTCDateTime, aclForeignKeyInfo);
    }
    
    [DebuggerHidden]
    private void DeleteConfObjectsWithFaultHandling(int firstIdValue, int nextIdValue, bool calculateComputerAndName, string objectsSessionCreationUTCDateTime, AclForeignKeyInfo aclForeignKeyInfo)
    {
        base.DeleteConfObjects(firstIdValue, nextIdValue, calculateComputerAndName, objectsSessionCreationUTCDateTime, aclForeignKeyInfo);
    }

    [DebuggerHidden]
    private void CleanupAclTablesWithFaultHandling(int prodMonitoringPlanId)
    {
        base.CleanupAclTables(prodMonitoringPlanId);
    }

    [DebuggerHidden]
    private void CleanupAnchorsWithFaultHandling(int prodMonitoringPlanId, string v710SpecificConfSessionObjTable_Id)
    {
        base.CleanupAnchors(prodMonitoringPlanId, v710SpecificConfSessionObjTable_Id);
    }

    [DebuggerHidden]
    private void CleanUpComputersWithFaltHandling(int monitoringPlanId)
    {
        base.CleanUpComputers(monitoringPlanId);
    }

    /// <summary>
    /// From here on, the value-returning helpers hand back the base result unchanged, for example
    /// the int id from base.AddItem, in the shape WrapperTyped expects for its captured result.
    /// </summary>
    [DebuggerHidden]
    private int AddItemWithFaultHandling(string tableName, int monitoringPlanId)
    {
        return base.AddItem(tableName, monitoringPlanId);
    }

    [DebuggerHidden]
    private int AddObjectComputerReturnIdWithFaultHandling(string computerName, int monitoringPlanId)
    {
        return base.AddObjectComputerReturnId(computerName, monitoringPlanId);
    }

    /// <summary>
    /// Returns the base sequence as is, without enumerating it; only a copy such as the one in
    /// WrapperTypedList reads it inside a retried closure.
    /// </summary>
    [DebuggerHidden]
    private IEnumerable<KeyValuePair<string, int>> AddObjectComputerReturnId2WithFaultHandling(string computerName, int monitoringPlanId)
    {
        return base.AddObjectComputerReturnId2(computerName, monitoringPlanId);
    }

    [DebuggerHidden]
    private int AddObjectPropretyWithFaultHandling(string sProperty, string sPropertyValue)
    {
        // Forwards to base.AddObjectPropertyReturnId, whose name differs from this helper's.
        return base.AddObjectPropertyReturnId(sProperty, sPropertyValue);
    }

    [DebuggerHidden]
    private int AddObjectTypeReturnIdWithFaultHandling(string sObjectType)
    {
        return base.AddObjectTypeReturnId(sObjectType);
    }

    [DebuggerHidden]
    private int AddSessionReturnIdWithFaultHandling(IConfRepSession confSessionRowToAdd, string lastIterationUTCDateTime, int monitoringPlanId, Guid databaseId)
    {
        return base.AddSessionReturnId(confSessionRowToAdd, lastIterationUTCDateTime, monitoringPlanId, databaseId);
    }

    [DebuggerHidden]
    private void CreateTableComputerIdsWithFaultHandling(string tableName)
    {
        base.CreateTableComputerIds(tableName);
    }

    [DebuggerHidden]
    private void CreateTableComputerNamesWithFaultHandling(string tableName)
    {
        base.CreateTableComputerNames(tableName);
    }

    [DebuggerHidden]
    private void DropTempTableWithFaultHandling(string tableName)
    {
        base.DropTempTable(tableName);
    }

    [DebuggerHidden]
    private void FinishParentIdObjectsWithComputerIdWithFaultHandling(int startRowId, int nextRowId, bool calculateComputerAndName, string objectsSessionCreationUTCDateTime)
    {
        base.FinishParentIdObjectsWithComputerId(startRowId, nextRowId, calculateComputerAndName, objectsSessionCreationUTCDateTime);
    }

    [DebuggerHidden]
    private void SwitchHiddenConfObjectsWithFaultHandling(int monitoringPlanId, int limit, string tempHiddenObjTable)
    {
        base.SwitchHiddenConfObjects2(monitoringPlanId, limit, tempHiddenObjTable);
    }
    
    [DebuggerHidden]
    private void UpdateSessionDateTimeWithFaultHandling(int sessionId, DateTime dateTime)
    {
        base.UpdateSessionDateTime(sessionId, dateTime);
    }

    [DebuggerHidden]
    private void UpdateSessionsNamesWithFaultHandling(string sessionName, Guid monitoringPlanId)
    {
        base.UpdateSessionsNames(sessionName, monitoringPlanId);
    }

    /// <summary>
    /// Returns the base List&lt;IConfRepSession&gt; reference itself; this method makes no copy.
    /// </summary>
    [DebuggerHidden]
    private List<IConfRepSession> GetAvaliableSessionsWithFaultHandling(string container, int monitoringPlanId, Guid databaseId)
    {
        return base.GetAvailableSessions(container, monitoringPlanId, databaseId);
    }

    /// <summary>
    /// Carries no DebuggerHidden attribute, so breakpoints inside it are honoured.
    /// </summary>
    private int GetDbVersionWithFaultHandling()
    {
        return base.GetDbVersion();
    }

    [DebuggerHidden]
    private int GetObjectsMaxIdsWithFaultHandling(int monitoringPlanId)
    {
        return base.GetObjectsMaxIds(monitoringPlanId);
    }

    [DebuggerHidden]
    private int GetPropertyValuesMaxIdsWithFaultHandling(int monitoringPlanId)
    {
        return base.GetPropertyValuesMaxIds(monitoringPlanId);
    }

    [DebuggerHidden]
    private IDictionary<int, string> GetSessionItemsWithFaultHandling(int itemKind)
    {
        // itemKind is passed on as a plain int, with no range check in this class.
        return base.GetSessionItems(itemKind);
    }

    [DebuggerHidden]
    private DateTime GetZeroSessionDateTimeWithFaultHandling(string parentMethodName, int monitoringPlanId, Guid databaseId)
    {
        return base.GetZeroSessionDateTime(parentMethodName, monitoringPlanId, databaseId);
    }

    [DebuggerHidden]
    private DateTime GetZeroSessionFullDateTimeWithFaultHandling(string parentMethodName, int monitoringPlanId, Guid databaseId)
    {
        return base.GetZeroSessionFullDateTime(parentMethodName, monitoringPlanId, databaseId);
    }

    [DebuggerHidden]
    private int GetZeroSessionIdWithFaultHandling(string parentMethodName, int monitoringPlanId, Guid databaseId)
    {
        return base.GetZeroSessionId(parentMethodName, monitoringPlanId, databaseId);
    }

    [DebuggerHidden]
    private int GetZeroSessionCountWithFaultHandling(int monitoringPlanId)
    {
        return base.GetZeroSessionCount(monitoringPlanId);
    }

    [DebuggerHidden]
    private int GetConfObjectsCountWithFaultHandling(Guid monitoringPlanId)
    {
        return base.GetConfObjectsCount(monitoringPlanId);
    }

    [DebuggerHidden]
    private bool TryGetItemWithFaultHandling(string tableName, int monitoringPlanId, out int id)
    {
        // The out value from base.TryGetItem flows straight to this helper's out argument.
        // TryGetItem above supplies a local for it because it calls this helper from inside a
        // lambda.
        return base.TryGetItem(tableName, monitoringPlanId, out id);
    }
    #endregion
}
