/*
 * Wraps each overridden database call of the base operator in a deadlock retry helper, so a failed
 * attempt can be re-run until the helper stops, honouring the cancellation token. Every override
 * forwards its arguments unchanged to the base method inside a delegate. Results are captured in
 * closure locals, overwritten by each attempt, and returned once the helper finishes. Sequence
 * results are copied into a list inside the retried delegate, so enumeration also falls under the
 * retry.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.Common.SitLib.Upload
{
	using DataBase;
	using DataBase.SRSConfigurationReporting;
	using Utils;

	internal sealed class RetryingDatabaseOperator : DatabaseOperator
	{
		/// <summary>
		/// Supplied by the constructor and shared by every call on this instance; the class never
		/// creates it.
		/// </summary>
		private readonly DeadlockRetryHelper retryHelper;

		protected readonly ITraceLogger traceLogger;

		protected readonly ICancellationToken cancellationToken;

		public RetryingDatabaseOperator(string serverName, string databaseName, int connectionTimeout, int commandTimeout, DeadlockRetryHelper deadlockRetryHelper, ICancellationToken token) : base(serverName, databaseName, connectionTimeout, commandTimeout)
		{
			retryHelper = deadlockRetryHelper;
			// The token is passed to each retry invocation, so cancelling it affects every
			// operation this instance runs.
			cancellationToken = token;
		}

		private void InvokeWithRetry(Action action)
		{
			// The action may run more than once, so the wrapped base call must tolerate being
			// repeated after a failed attempt.
			retryHelper.Invoke(action, cancellationToken, 1);
		}

		private T InvokeWithRetry<T>(Func<T> func)
		{
			// Starts at default(T); if the helper returns without the delegate completing, that
			// default is what the caller gets.
			T result = default(T);
			retryHelper.Invoke(delegate
			{
				// Each attempt overwrites the captured result, so only the value from the last
				// completed attempt is returned.
				result = func();
			}, cancellationToken, 1);
			return result;
		}

		/// <summary>
		/// A lambda whose return type is an IEnumerable, such as the one in
		/// AddObjectComputerReturnId2, binds to this overload because IEnumerable&lt;T&gt; is more
		/// specific than a bare T.
		/// </summary>
		private IEnumerable<T> InvokeWithRetry<T>(Func<IEnumerable<T>> func)
		{
			IEnumerable<T> result = null;
			retryHelper.Invoke(delegate
			{
				// Copying into a List enumerates the sequence inside the retried delegate. A
				// lazily evaluated result would otherwise run its query after the retry scope had
				// already returned.
				result = new List<T>(func());
			}, cancellationToken, 1);
			return result;
		}

		public override void DeleteSession(IConfRepSession session, bool flag, string name, int id, Guid guid)
		{
			InvokeWithRetry(delegate
			{
				base.DeleteSession(session, flag, name, id, guid);
			});
		}

		public override void DeleteZeroSession(string name, int id, Guid guid)
		{
			InvokeWithRetry(delegate
			{
				base.DeleteZeroSession(name, id, guid);
			});
		}

		public override void InitBulkOperation2()
		{
			// The base method is passed as a method group, which converts to Action because it
			// takes no arguments and returns void.
			InvokeWithRetry(base.InitBulkOperation2);
		}

		public override void EndBulkOperation2()
		{
			InvokeWithRetry(base.EndBulkOperation2);
		}

		public override void DeleteItemName(int sessionId, int itemId, AclForeignKeyInfo aclInfo)
		{
			InvokeWithRetry(delegate
			{
				base.DeleteItemName(sessionId, itemId, aclInfo);
			});
		}

		public override void DeleteHiddenConfObjects(int sessionId)
		{
			InvokeWithRetry(delegate
			{
				base.DeleteHiddenConfObjects(sessionId);
			});
		}

		public override void DeleteHiddenConfObjects(int sessionId, int itemId, bool flag, string tableName, AclForeignKeyInfo aclInfo)
		{
			InvokeWithRetry(delegate
			{
				base.DeleteHiddenConfObjects(sessionId, itemId, flag, tableName, aclInfo);
			});
		}

		public override void DeleteConfObjects(int sessionId, int itemId, bool flag, string tableName, AclForeignKeyInfo aclInfo)
		{
			InvokeWithRetry(delegate
			{
				base.DeleteConfObjects(sessionId, itemId, flag, tableName, aclInfo);
			});
		}

		public override void CleanupAclTables(int sessionId)
		{
			InvokeWithRetry(delegate
			{
				base.CleanupAclTables(sessionId);
			});
		}

		public override void CleanupAnchors(int sessionId, string tableName)
		{
			InvokeWithRetry(delegate
			{
				base.CleanupAnchors(sessionId, tableName);
			});
		}

		public override void CleanUpComputers(int sessionId)
		{
			InvokeWithRetry(delegate
			{
				base.CleanUpComputers(sessionId);
			});
		}

		public override int AddItem(string name, int id)
		{
			// The new id from the completed attempt is returned. If an earlier attempt inserted
			// the row before failing, the retry issues the insert again.
			return InvokeWithRetry(() => base.AddItem(name, id));
		}

		public override int AddObjectComputerReturnId(string name, int id)
		{
			return InvokeWithRetry(() => base.AddObjectComputerReturnId(name, id));
		}

		public override IEnumerable<KeyValuePair<string, int>> AddObjectComputerReturnId2(string name, int id)
		{
			// Results are buffered into a list before returning, so the caller gets a fully read
			// sequence rather than a deferred query.
			return InvokeWithRetry(() => base.AddObjectComputerReturnId2(name, id));
		}

		public override int AddObjectPropertyReturnId(string name, string value)
		{
			return InvokeWithRetry(() => base.AddObjectPropertyReturnId(name, value));
		}

		public override int AddObjectTypeReturnId(string name)
		{
			return InvokeWithRetry(() => base.AddObjectTypeReturnId(name));
		}

		public override int AddSessionReturnId(IConfRepSession session, string name, int id, Guid guid)
		{
			return InvokeWithRetry(() => base.AddSessionReturnId(session, name, id, guid));
		}

		public override void CreateTableComputerIds(string tableName)
		{
			InvokeWithRetry(delegate
			{
				base.CreateTableComputerIds(tableName);
			});
		}

		public override void CreateTableComputerNames(string tableName)
		{
			InvokeWithRetry(delegate
			{
				base.CreateTableComputerNames(tableName);
			});
		}

		public override void DropTempTable(string tableName)
		{
			InvokeWithRetry(delegate
			{
				base.DropTempTable(tableName);
			});
		}

		public override void FinishParentIdObjectsWithComputerId(int sessionId, int itemId, bool flag, string tableName)
		{
			InvokeWithRetry(delegate
			{
				base.FinishParentIdObjectsWithComputerId(sessionId, itemId, flag, tableName);
			});
		}

		public override void SwitchHiddenConfObjects(int sessionId, int itemId, string tableName)
		{
			InvokeWithRetry(delegate
			{
				base.SwitchHiddenConfObjects(sessionId, itemId, tableName);
			});
		}

		public override void SwitchHiddenConfObjects2(int sessionId, int itemId, string tableName)
		{
			InvokeWithRetry(delegate
			{
				base.SwitchHiddenConfObjects2(sessionId, itemId, tableName);
			});
		}

		public override void UpdateSessionDateTime(int sessionId, DateTime dateTime)
		{
			InvokeWithRetry(delegate
			{
				base.UpdateSessionDateTime(sessionId, dateTime);
			});
		}

		public override void UpdateSessionsNames(string name, Guid guid)
		{
			InvokeWithRetry(delegate
			{
				base.UpdateSessionsNames(name, guid);
			});
		}

		public override List<IConfRepSession> GetAvailableSessions(string name, int id, Guid guid)
		{
			// The lambda returns a List, which matches Func<T> exactly, so the generic overload is
			// used and the list comes back as-is, not re-copied.
			return InvokeWithRetry(() => base.GetAvailableSessions(name, id, guid));
		}

		public override int GetDbVersion()
		{
			return InvokeWithRetry(() => base.GetDbVersion());
		}

		public override int GetObjectsMaxIds(int sessionId)
		{
			return InvokeWithRetry(() => base.GetObjectsMaxIds(sessionId));
		}

		public override int GetPropertyValuesMaxIds(int sessionId)
		{
			return InvokeWithRetry(() => base.GetPropertyValuesMaxIds(sessionId));
		}

		public override IDictionary<int, string> GetSessionItems(int sessionId)
		{
			return InvokeWithRetry(() => base.GetSessionItems(sessionId));
		}

		public override DateTime GetZeroSessionDateTime(string name, int id, Guid guid)
		{
			return InvokeWithRetry(() => base.GetZeroSessionDateTime(name, id, guid));
		}

		public override DateTime GetZeroSessionFullDateTime(string name, int id, Guid guid)
		{
			return InvokeWithRetry(() => base.GetZeroSessionFullDateTime(name, id, guid));
		}

		public override int GetZeroSessionId(string name, int id, Guid guid)
		{
			return InvokeWithRetry(() => base.GetZeroSessionId(name, id, guid));
		}

		public override bool TryGetItem(string name, int id, out int itemId)
		{
			// An out parameter cannot be captured by an anonymous method, so the lookup writes
			// into these locals and they are copied out afterwards.
			bool result = false;
			int foundItemId = 0;
			InvokeWithRetry(delegate
			{
				result = base.TryGetItem(name, id, out foundItemId);
			});
			// itemId is always assigned, even on a false result. It is 0 unless the base call set
			// foundItemId.
			itemId = foundItemId;
			return result;
		}
	}
}
