namespace Ellavan.Cancellation
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Ellavan.Cancellation.ActivityRecords;
	using Ellavan.Cancellation.Oracle;
	using Ellavan.Cancellation.Oracle.Wrappers;
	using Ellavan.Cancellation.Settings;
	using Ellavan.Cancellation.Oracle.Knowledge;
	using NLog;
	using q = global::ペルソナキトリマ.ムラコーヤキトリイチ;

	/// <summary>
	/// Data collection class.
	/// </summary>
	internal partial class DataCollector
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        private readonly IEnumerable<OracleAuditObject> _audits;

        private readonly IConnectionHelper _connection;

        private readonly string _dbName;

        private readonly QueryBuilder _queryBuilder;

        /// <summary>
        /// The dictionary of auxiliary session ID's.
        /// </summary>
		private readonly Dictionary<SessionIdKeys, long> _sessionIdDictionary;

		private readonly Dictionary<SessionIdKeys, long> _unifiedSessionIdDictionary;

		/// <summary>
		/// A flag isTest.
		/// </summary>
		private bool _isTest;

		/// <summary>
		/// A flag isResolveErrorCodesEnabled.
		/// </summary>
		private bool _isErrorCodeTest;

		/// <summary>
		/// Gets last file time processed.
		/// </summary>
		private long lastRecordFileTime;

        /// <summary>
        /// Processed records count
        /// </summary>
        private uint _recordsCount;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataCollector" /> class.
        /// </summary>
        /// <param name="dbName">The name of database.</param>
        /// <param name="connection">The object for connecting to Oracle Database.</param>
        /// <param name="queryBuilder">The object to build a query.</param>
        /// <param name="lastRecordFileTime"> Last record file time.</param>
        /// <param name="sessionIds">Provide session id values</param>
        /// <param name="audits">Provides audit objects</param>
        internal DataCollector(string dbName, IConnectionHelper connection, QueryBuilder queryBuilder,
            long lastRecordFileTime, SessionIds sessionIds, IEnumerable<OracleAuditObject> audits)
        {
		    // The stored file time is the high-water mark; ReadAuditTables only raises it, so a
		    // caller can pass it back on the next run.
		    SetLastRecordFileTime(lastRecordFileTime);
            _dbName = dbName;
            _queryBuilder = queryBuilder;
            _audits = audits;
            _connection = connection;
            // Session IDs of this connection and of the auxiliary OCI and XML sessions; rows from
            // any of them are treated as background activity and skipped.
            _sessionIdDictionary = new Dictionary<SessionIdKeys, long>
            {
                {SessionIdKeys.Current, connection.GetCurrentSessionId()},
                {SessionIdKeys.Oci, sessionIds.GetOci()},
                {SessionIdKeys.Xml, sessionIds.GetLast()}
            };
            // Unified audit rows carry their own session IDs, so a parallel set is kept for them
            // and chosen by the row's audit source.
            _unifiedSessionIdDictionary = new Dictionary<SessionIdKeys, long>
            {
                {SessionIdKeys.Current, connection.GetCurrentUnifiedSessionId()},
                {SessionIdKeys.Oci, sessionIds.GetOci()},
                {SessionIdKeys.Xml, sessionIds.GetLastUnified()}
            };
            // The count covers every row read, including skipped ones and stub records.
            SetRecordsCount(0);
        }

        private bool GetIsTest() => _isTest;

        internal bool IsTest
        {
            set => _isTest = value;
        }

        private bool GetIsResolveErrorCodesEnabled() => _isErrorCodeTest;

        internal bool IsResolveErrorCodesEnabled
        {
            set => _isErrorCodeTest = value;
        }

        internal long LastRecordFileTime => lastRecordFileTime;

        private void SetLastRecordFileTime(long fileTime)
        {
            lastRecordFileTime = fileTime;
        }

        

        private uint GetRecordsCount()
        {
            return _recordsCount;
        }

        private void SetRecordsCount(uint recordsCount)
        {
            _recordsCount = recordsCount;
        }

        /// <summary>
        /// Gets a session ID for the connected user.
        /// </summary>
        /// <value>The current session ID.</value>
        public long CurrentSessionId => _sessionIdDictionary[SessionIdKeys.Current];

        public long CurrentUnifiedSessionId => _unifiedSessionIdDictionary[SessionIdKeys.Current];

		/// <summary>
		/// Collects the activity records.
		/// </summary>
		/// <param name="omitIncludeProtectedFilesConfig">Omitlist of protected files.</param>
		/// <param name="omitIncludeConfig">Omitlist of activity records.</param>
		/// <returns></returns>
		internal IEnumerable<ActivityRecord> CollectActivityRecords(OmitList omitIncludeProtectedFilesConfig, OmitList omitIncludeConfig)
        {
            log.Info("Collecting audit records");
            // Stub records are yielded before the real audit rows, not instead of them.
            if (GetIsTest())
            {
                foreach (var activityRecord in CreateStubRecord())
                {
                    SetRecordsCount(GetRecordsCount() + 1);
                    yield return activityRecord;
                }
            }

            foreach (var activityRecord in ReadAuditTables(omitIncludeProtectedFilesConfig, omitIncludeConfig))
            {
				yield return activityRecord;
			}
        }

        /// <summary>
        /// To fetch and return DbActivityRecords
        /// </summary>
        /// <param name="omitIncludeProtectedFilesConfig">Omitlist of protected files</param>
        /// <param name="omitIncludeConfig">Omitlist of activity records</param>
        /// <returns></returns>
        private IEnumerable<ActivityRecord> ReadAuditTables(OmitList omitIncludeProtectedFilesConfig, OmitList omitIncludeConfig)
        {
            var errorCodesDictionary = new Dictionary<int, string>();
            // The query shape depends on whether unified auditing exists on the connected
            // database.
            var query = _queryBuilder.GetAuditQuery(_connection.IsUnifiedAuditExist());
            var queryTable = new QueryTable(query.QueryText, query.Columns);
            var recordDirector = new ActivityRecordDirector(_dbName, _audits);
            foreach (var row in queryTable.GetRows(_connection))
            {
                // Counted before any filtering, so the logged total includes rows later skipped.
                SetRecordsCount(GetRecordsCount() + 1);
                var wrapper = new AuditTableRowWrapper(row);
                var activityRecord = recordDirector.CreateRecord(wrapper);
				//Get last record time
				if (lastRecordFileTime < activityRecord.Time.ToFileTimeUtc())
				{
					// The high-water mark is updated before the skip checks, so skipped rows still
					// advance it and are not read again.
					SetLastRecordFileTime(activityRecord.Time.ToFileTimeUtc());
				}
				// Checks short-circuit in this order; the protected-files list is matched against
				// the OS user, the general list against the database user.
				if (activityRecord.Skip || IsBackgroundProcess(wrapper) 
                    || IsInOmitList(omitIncludeProtectedFilesConfig, wrapper.OsUser, activityRecord)
                    || IsInOmitList(omitIncludeConfig, wrapper.User, activityRecord))
                {
                    continue;
                }

                // Error reasons are resolved only for failed rows that survived filtering, so
                // skipped rows never cost a lookup.
                if (GetIsResolveErrorCodesEnabled() && wrapper.ReturnCode != 0)
                {
                    IncludeErrorCodes(errorCodesDictionary, wrapper, _connection, activityRecord);
                }
                yield return activityRecord;
            }

            // Because the iterator is lazy, this runs only when the caller enumerates to the end.
            log.Info(string.Format(q.dd(1696338201), GetRecordsCount()));
        }

        /// <summary>
        /// To add error code reason and error in error code dictionary
        /// </summary>
        /// <param name="errorCodesDictionary">Error code dictionary</param>
        /// <param name="wrapper">Audit wrapper</param>
        /// <param name="connection">The object for connecting to Oracle Database.</param>
        /// <param name="activityRecord">Activity record </param>
        private static void IncludeErrorCodes(IDictionary<int, string> errorCodesDictionary, IAuditTableRowWrapper wrapper, IConnectionHelper connection, ActivityRecord activityRecord)
        {
            // Each distinct return code is resolved at most once per read, cached in the
            // dictionary owned by ReadAuditTables.
            if (!errorCodesDictionary.ContainsKey(wrapper.ReturnCode))
            {
                var errormessge = connection.ResolveReturnCode(wrapper.ReturnCode);
                errorCodesDictionary.Add(wrapper.ReturnCode, errormessge);
            }
            // Placeholders in the resolved message are replaced with the object name and with
            // schema and name joined.
            ActivityRecordDirector.AddReason(activityRecord, errorCodesDictionary[wrapper.ReturnCode].Replace(q.dd(1696338348), wrapper.Name).Replace(q.dd(1696338359), wrapper.Schema + q.dd(1696339064) + wrapper.Name));
        }

        /// <summary>
        /// To check audit to be avoided from processed or not.
        /// </summary>
        /// <param name="omitList">Omit list accounts</param>
        /// <param name="Name">User or Os user</param>
        /// <param name="activityRecord">Activity record</param>
        /// <returns></returns>
        private static bool IsInOmitList(OmitList omitList, string Name, ActivityRecord activityRecord)
        {
            // A name not accepted by the include list is omitted before the omit list is
            // consulted.
            if (!omitList.IsInIncludeList(Name))
            {
                log.Debug(string.Format(q.dd(1696338307), activityRecord.Time, activityRecord.ActionType, activityRecord.ObjectType, activityRecord.ObjectPath, activityRecord.ChangeOwner));
                return true;
            }

            // The omit list is checked only when one is configured.
            if (omitList.IsOmitListExist() && omitList.IsInOmitList(Name))
            {
                log.Debug(string.Format(q.dd(1696338426), activityRecord.Time, activityRecord.ActionType, activityRecord.ObjectType, activityRecord.ObjectPath, activityRecord.ChangeOwner));
                return true;
            }
            return false;
        }

        /// <summary>
		/// Creates the stub record.
		/// </summary>
		/// <returns></returns>
        private static IEnumerable<ActivityRecord> CreateStubRecord()
        {
            log.Info("Fake access records ");
            yield break;
        }

		/// <summary>
		/// Checks the row to determine whether the row has been generated by Ellavan.
		/// </summary>
		/// <param name="row">The row to check.</param>
		/// <returns>True if the row is in list of auxiliary session IDs.</returns>
		private bool IsBackgroundProcess(AuditTableRowWrapper row)
		{
            // A session ID of 0xFFFFFFFF is never treated as background, even if that value were
            // in a dictionary.
            if (row.SessionId == 0xFFFFFFFF)
                return false;
            // The audit source picks which session-ID set applies; the comparison ignores case.
            if (row.AuditSource.Equals(q.dd(1696338338), StringComparison.OrdinalIgnoreCase))
                return this._unifiedSessionIdDictionary.ContainsValue(row.SessionId);
            return this._sessionIdDictionary.ContainsValue(row.SessionId);
		}
    }
}
