/*
 * Declares the database contract used by the upload: a connection-scoped operator with timeout and
 * deadlock settings, session lookup and deletion keyed by managed object, product code and
 * container Guid, id-returning inserts for properties, types, computers and items, and table
 * helpers for bulk work. The file also holds the report numbers of two risk-assessment report
 * families, a connection-opening interface and the delegate behind
 * ICommonDatabaseOperator.TraceEvent.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting;
using System.Data.Common;

namespace Ellavan.Common.SitLib.Upload.DataBase
{
	public enum IdSourceType
	{
		None,
		Increment,
		Explicit
	}

	/// <summary>
	/// IDisposable is already inherited through ICommonDatabaseOperator, so listing it again adds
	/// no member; Cancel, DeadlockPriority, CloseConnection and TraceEvent also come from there.
	/// </summary>
	public interface IDatabaseOperator : ICommonDatabaseOperator, IDisposable
	{
		int OperationTimeout { get; set; }
		void OpenConnection();

		/// <summary>
		/// Session methods identify a session group by managed-object name, product code and a
		/// Guid; AddSessionReturnId returns an int id, and the methods below take such an int
		/// sessionId.
		/// </summary>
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

		/// <summary>
		/// Each computer insert has an overload without and one with a sessionId.
		/// </summary>
		int AddObjectComputerReturnId(string computerName);

		// return: hash-table where none empty items are: KeyEntry[ ComputerName ] = ComputerID
		IEnumerable<KeyValuePair<string, int>> AddObjectComputerReturnId2(string computerNameTable);
		IEnumerable<KeyValuePair<string, int>> AddObjectComputerReturnId2(string computerNameTable, int sessionId);
		int AddObjectComputerReturnId(string computerName, int sessionId);

		void AddSqlPermissionTexts(string permissionTextTable, int serverObjectId, int objectTypeId, int sessionId);
		/// <summary>
		/// InitBulkOperation2 and EndBulkOperation2 are declared as a pair around bulk work.
		/// </summary>
		void InitBulkOperation2();

		void EndBulkOperation2();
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
		int GetZeroSessionCount(int productCode);

		int GetConfObjectsCount(Guid containerId);

		int AddItem(string name, int session);
		// From 162's copy of this interface (kept out of the build), for 163's privileges and
		// nested sets (BulkDataManager.FillPrivileges, FillRoles, BuildNestedSets).
		int GetPrivilegesMaxId(int sessionId, int itemId, string privilegesTable);
		void AddPrivileges(string privilegesTempTable, int sessionId, int itemId, string privilegesTable);
		void CreateTablePrivileges(string tableName);
		void BuildNestedSets(int sessionId);
		IDictionary<int, string> GetSessionItems(int sessionId);
		void DeleteItemName(int sessionId, int itemNameId, AclForeignKeyInfo afki);
		/// <summary>
		/// Parameters named tableName or ending in Table carry table names; the CreateTable methods
		/// take such a name and DropTempTable takes one to drop.
		/// </summary>
		void CreateTableComputerIds(string tableName);
		void CreateTableComputerNames(string tableName);
		void CreateTableSqlPermissionTexts(string tableName);
		void DeleteHiddenConfObjects(int sessionId, int itemId, bool exclude, string computerNameTable,
			AclForeignKeyInfo afki);
		void DeleteConfObjects(int sessionId, int itemId, bool exclude, string computeIdTable, AclForeignKeyInfo afki);
		void OptimizeDatabase();

		DbConnection Connection { get; }
	}

	/// <summary>
	/// Numbers run 1 to 4 here and continue 5 to 11 in SpoRiskAssessmentReports, so the two classes
	/// share no value; SiteCollectionsWithObjectsWithDirectPermissions appears in both, as 4 and as
	/// 11.
	/// </summary>
	public static class SpaRiskAssessmentReports
	{
		public const int SiteCollectionsWithGetLinkEnabled = 1;
		public const int SitesWithAnonymousSharingEnabled = 2;
		public const int ObjectsWithAnonymousOrEveryoneAccess = 3;
		public const int SiteCollectionsWithObjectsWithDirectPermissions = 4;
	}
	public static class SpoRiskAssessmentReports
	{
		public const int ObjectsWithExternalOrAnonymousEditAccess = 5;
		public const int ObjectsWithEveryoneAccess = 6;

		public const int FoldersSharedWithAnonymous = 7;
		public const int FilesSharedWithAnonymous = 8;
		public const int FoldersSharedWithExternal = 9;
		public const int FilesSharedWithExternal = 10;
		public const int SiteCollectionsWithObjectsWithDirectPermissions = 11;
	}

	public interface IOpenConnectionOperation
	{
		void Open();
	}

	/// <summary>
	/// Signature of ICommonDatabaseOperator.TraceEvent; data is typed object, so handlers must cast
	/// it.
	/// </summary>
	public delegate void TraceEventHandler(object sender, object data);
}
