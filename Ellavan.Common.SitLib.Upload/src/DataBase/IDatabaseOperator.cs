/*
 * Disposable contract for the SQL work of a configuration upload: opening and closing the
 * connection, and creating, listing and deleting sessions keyed by managed object, product code
 * and container GUID. It also covers id lookups for objects, properties, types, computers and
 * privileges, temp-table creation and dropping, object and ACL cleanup per session and item,
 * nested-set building, optimization and cancellation. Many members take a table name instead of
 * values; the CreateTable methods and DropTempTable work with such named tables.
 */
using Catalogs.SQLProvider.Use;
using System;
using System.Collections.Generic;
using Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting;


namespace Ellavan.Common.SitLib.Upload.DataBase
{
    public interface IDatabaseOperator : IDisposable
    {
        int OperationTimeout { get; set; }
        int DeadlockPriority { get; set; }
		void OpenConnection();
		void CloseConnection();
        int AddSessionReturnId(IConfRepSession Session, string sManagedObject, int productCode, Guid managedObjectId);
        void DeleteSession(IConfRepSession Session, bool bIfZeroSession, string sManagedObject, int productCode, Guid containerId);
        void DeleteZeroSession(string sManagedObject, int productCode, Guid containerId);
        DateTime GetZeroSessionFullDateTime(string managedObject, int productCode, Guid containerId);
        List<IConfRepSession> GetAvailableSessions(string sManagedObject, int productCode, Guid containerId);
        void UpdateSessionsNames(string sManagedObject, Guid containerId);
        DateTime GetZeroSessionDateTime(string sManagedObject, int productCode, Guid containerId);
		int AddObjectPropertyReturnId(string original, string friendly);
        int AddObjectTypeReturnId(string type);
		int GetObjectsMaxIds(int sessionId);
		int GetPropertyValuesMaxIds(int sessionId);
        int AddObjectComputerReturnId(string computerName);
        /// <summary>
        /// The table-name overloads return one name-to-int pair per computer, while the single-name
        /// overloads below return one int; each form has a variant that also takes a session id.
        /// </summary>
        IEnumerable<KeyValuePair<string, int>> AddObjectComputerReturnId2(string computerNameTable);
        IEnumerable<KeyValuePair<string, int>> AddObjectComputerReturnId2(string computerNameTable, int sessionId);
        int AddObjectComputerReturnId(string computerName, int sessionId);
        
        /// <summary>
        /// Both privilege members take the privileges table name plus a session and item id;
        /// AddPrivileges also takes the name of a temporary source table.
        /// </summary>
        int GetPrivilegesMaxId(int sessionId, int itemId, string privilegesTable);
        void AddPrivileges(string privilegesTempTable, int sessionId, int itemId, string privilegesTable);

        void InitBulkOperation2();
        void EndBulkOperation2();
        /// <summary>
        /// Takes a table of computer ids, where SwitchHiddenConfObjects below takes a single
        /// computer name.
        /// </summary>
        void SwitchHiddenConfObjects2(int sessionId, int itemId, string computerIdTable);

        void FinishParentIdObjectsWithComputerId(int sessionId, int itemId, bool hidden, string computerIdTable);

        void CleanupAclTables(int sessionId);
        void CleanupAnchors(int sessionId, string anchorObjectGuid);
        void SwitchComputerId(int sessionId, int itemId, bool hidden, int computerId1, int computerId2);
        void CleanUpComputers(int sessionId);

        void UpdateSessionDateTime(int sessionId, DateTime sessionDateTime);

        int GetDbVersion();

        void DropTempTable(string tableName);
        int GetZeroSessionId(string managedObject, int productCode, Guid containerId);
        int AddItem(string name, int session);
        IDictionary<int, string> GetSessionItems(int sessionId);
        /// <summary>
        /// DeleteItemName and the object-deletion overloads that take a table argument also receive
        /// AclForeignKeyInfo alongside the session and item ids.
        /// </summary>
        void DeleteItemName(int sessionId, int itemNameId, AclForeignKeyInfo afki);
        void SwitchHiddenConfObjects(int sessionId, int itemId, string computerName);
        void DeleteHiddenConfObjects(int sessionId);
        void CreateTableComputerIds(string tableName);
        void CreateTableComputerNames(string tableName);
        void CreateTablePrivileges(string tableName);
        void DeleteHiddenConfObjects(int sessionId, int itemId, bool exclude, string computerNameTable, AclForeignKeyInfo afki);
        void DeleteConfObjects(int sessionId, int itemId, bool exclude, string computeIdTable, AclForeignKeyInfo afki);
        void OptimizeDatabase();
        void Cancel();
        void BuildNestedSets(int sessionId);
    }
}
