/*
 * Reads events for one named extended events trace on one server, in batches from its storage.
 * Register collects the init info of running traces and must be called before HasPending.
 * HasPending then deletes the session if nothing registered, keeps it if the saved configuration
 * is unchanged, or recreates it through InitTraceJob. TryDequeue is then called repeatedly. It
 * fills _events with up to MaxCount rows per query and hands them out one at a time. It moves
 * _tracePosition forward so the next query starts from the last event returned. _beginTime fixes
 * the upper time bound for the reader's lifetime, and _storageRead stops further fetching once a
 * batch comes back short or the queue runs dry.
 */
using System.Runtime.CompilerServices;
using Ellavan.SQLA.Common.ErrorReporting;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.EventsLibrary.Common;
using Ellavan.SQLA.EventsLibrary.TraceConfig;
using Ellavan.SQLA.Helper.CS.Configuration;
using Ellavan.SQLA.Library.DatabaseManagment;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Ellavan.SQLA.Common;
using CancellationToken = Ellavan.SQLA.Common.CancellationToken;

internal sealed partial class SqlTraceReader : IBufferedTraceEvents
{
    /// <summary>
    /// Row limit passed into the select template. A batch of exactly this many rows means more may
    /// remain in storage.
    /// </summary>
    private const int MaxCount = 10000;
    /// <summary>
    /// Number of rows at the start of a batch that are checked against the tail of the previous
    /// batch for duplicates.
    /// </summary>
    private const int LastSequenceIdsCount = 20;

    private readonly List<TraceInitInfo> _newInitInfo = new List<TraceInitInfo>();
    private readonly Queue<SqlEvent> _events = new Queue<SqlEvent>();
    private readonly IServer _server;
    private readonly EventsTraceSettings _settings;
    /// <summary>
    /// Used both as the pause after capturing _beginTime and as the amount the lower time bound is
    /// pulled back on fetches after the first.
    /// </summary>
    private readonly TimeSpan _timeShift = TimeSpan.FromMilliseconds(4);
    private string _activeLogPath;
    private readonly string _aolDbInstanceName;
    private DateTime? _beginTime;
    private TimeSpan? _clockOffset;
    private readonly TraceId _id;
    private readonly EventWriter _logError;
    private readonly ConnectionFactory _connectionFactory;
    private readonly ITraceConfigRw _traceConfig;
    private bool _doStart;
    private readonly IEnumerable<ISqlEventHandler> _handlerClients;
    /// <summary>
    /// True only until the first select command is built. That first command uses the exact
    /// position time, without the shift.
    /// </summary>
    private bool _initTraceDone = true;
    /// <summary>
    /// Sequence ids of the last rows of the previous batch. Rows past MaxCount -
    /// LastSequenceIdsCount are recorded, so with the values here rows 9981 to 10000.
    /// </summary>
    private readonly HashSet<long> _lastSequenceIds = new HashSet<long>();
    private readonly CancellationToken _stopRequest;
    private bool _storageRead;
    private readonly string _traceName;
    private TracePosition _tracePosition;

    /// <summary>
    /// _aolDbInstanceName is built from the lowercased trace name, with the lowercased GroupId
    /// inserted when the server is a group member. It serves as the file name prefix for the
    /// session's files and as an identifier in error events.
    /// </summary>
    public SqlTraceReader(string traceName, IServer server, EventsTraceSettings ts, string activeLogPath, ConnectionFactory connectionFactory,
        EventWriter logError, ITraceConfigRw traceConfig, IEnumerable<ISqlEventHandler> handlerClients, CancellationToken stopRequest)
    {
        _connectionFactory = connectionFactory;
        _traceName = traceName;
        if (server.IsAgMember)
            _aolDbInstanceName = StringResolver.GetCachedString(1469254523) + GetKey().ToLower() + StringResolver.GetCachedString(1469254497) +
                                 server.GroupId.ToLower() + StringResolver.GetCachedString(1469254489);
        else
            _aolDbInstanceName = StringResolver.GetCachedString(1469254523) + GetKey().ToLower() + StringResolver.GetCachedString(1469254489);
        _server = server;
        _settings = ts;
        // A null path becomes empty, so GetActiveDirectory will query the server on first use.
        _activeLogPath = activeLogPath ?? String.Empty;
        _id = new TraceId(server, traceName);
        _logError = logError;
        _traceConfig = traceConfig;
        _handlerClients = handlerClients;
        _stopRequest = stopRequest;
    }

    public string GetKey()
    {
        return _traceName;
    }

    /// <summary>
    /// A TraceInitInfo for another trace name throws. Inactive traces are ignored. Each running one
    /// enables the start, adds its init info, and may advance the stored position.
    /// </summary>
    public void Register(TraceInitInfo ti, TracePosition tracePosition, bool running)
    {
        if (!GetKey().Equals(ti.TraceName))
            throw new InvalidOperationException();
        if (!running) //ignore inactive trace
            return;
        _doStart = true;
        _newInitInfo.Add(ti);
        UpdateTracePosition(tracePosition);
    }

    public bool HasPending()
    {
        Trace.TraceInformation($"Start Trace {_id} in StartTrace, _doStart={_doStart}");
        // With nothing registered, the session is torn down and configuration marks the trace
        // deleted. Delete errors are only reported, and the result is false.
        if (!_doStart)
        {
            try
            {
                //logically we still consider trace as deleted
                DeleteExtendedEventsSession(false, null);
            }
            catch (Exception e)
            {
                string errText = $"{_id} Delete trace in DeleteExtendedEventsSession error {e}";
                Trace.TraceError(errText);
                TraceEventErrors.WriteTargetWarningEvent(WarningId.EventTracingArgumentError, _server, e, _logError,
                    _aolDbInstanceName, _server.Name);
            }
            return false;
        }
        //futher we assume that trace must be activated
        foreach (ISqlEventHandler ohc in _handlerClients)
            ohc.Flush();

        // Runs before reading the status, so a session left running under a previous log directory
        // is removed first.
        CheckActivityStatus();

        int status = GetHistoryStatus(GetActiveDirectory(), out bool traceOpen);
        Trace.TraceInformation($"Start Trace {_id} after GetHistoryStatus, _traceOpen={traceOpen}, status={status}");

        bool result = isChangeInTrace();
        Trace.TraceInformation($"Start Trace {_id} after result={result} check");

        // An open session whose saved events and filters match the new ones is kept. With status 0
        // an extra command runs and an error event is written.
        if (traceOpen && !result)
        {
            if (status == 0)
            {
                string query = string.Format(StringResolver.GetCachedString(1469254257), GetMaxSequenceInStorage(GetActiveDirectory()));
                ExecuteSqlNonQuery(query);
                _logError.WriteTargetErrorEvent(_server, string.Concat(StringResolver.GetCachedString(1469254230), _aolDbInstanceName,
                    StringResolver.GetCachedString(1469254200), _server.Name, StringResolver.GetCachedString(1469254176)), (Exception)null);
            }
            return true;
        }

        bool isDeleteState = _traceConfig.IsTraceDelete(_id);
        Trace.TraceInformation($"Start Trace {_id} at isChangeInTrace check in if status={traceOpen}, isDeleteState={isDeleteState}");
        // Writes an error event only when the session is closed and configuration does not mark
        // the trace deleted, meaning it stopped unexpectedly.
        if (!traceOpen && !_traceConfig.IsTraceDelete(_id))
        {
            _logError.WriteTargetErrorEvent(_server, string.Concat(StringResolver.GetCachedString(1469254230), _aolDbInstanceName,
                StringResolver.GetCachedString(1469254200), _server.Name, StringResolver.GetCachedString(1469254072)), (Exception)null);
        }
        // Reached when the session is closed or its configuration changed. !traceOpen tells
        // InitTraceJob not to run the status 1 commands.
        InitTraceJob(!traceOpen, status);

        Trace.TraceInformation($"Start Trace {_id} complete");
        return true;
    }

    /// <summary>
    /// For an open session with status 1, the same two commands as in DeleteExtendedEventsSession
    /// run first. The flattened events and filters of all registered infos then fill the localized
    /// template along with directory, size limits, file name and max sequence. The saved init info
    /// and log path are updated, and the delete flag is cleared.
    /// </summary>
    private void InitTraceJob(bool sessionStopped, int status)
    {
        if (!sessionStopped && status == 1)
        {
            int sequence = GetMaxSequenceInStorage(GetActiveDirectory());
            string query1 = string.Format(StringResolver.GetCachedString(1469253985), sequence);
            ExecuteSqlNonQuery(query1);
            string query2 = string.Format(StringResolver.GetCachedString(1469253958), sequence);
            ExecuteSqlNonQuery(query2);
        }
        List<int> curEvents = new List<int>();
        List<string> curFilters = new List<string>();
        foreach (TraceInitInfo cii in _newInitInfo)
        {
            curEvents.AddRange(cii.EventIds);
            curFilters.AddRange(cii.InitTraceFilters);
        }
        // For example, EventIds 12 and 45 become "(12), (45)".
        string eventsList = string.Join(@", ", curEvents.Select(c => String.Format(@"({0})", c)).ToArray());
        string filtersList = GetSqlFilters(curFilters);
        string activeLogFileName = _aolDbInstanceName;
        string empty = String.Empty;
        var queryFilterList = string.Format(LocalizedText.GetText(),
            GetActiveDirectory(), _settings.MaxFileSize, _settings.MaxRolloverFiles, activeLogFileName,
            GetMaxSequenceInStorage(GetActiveDirectory()), empty, eventsList, filtersList);

        ExecuteSqlNonQuery(queryFilterList);
        // SaveInitInfo
        _traceConfig.SaveInitInfo(_id, _newInitInfo);
        _traceConfig.SaveLogPath(_id, _activeLogPath);
        //needed in case we run after step decrease reestablish trace
        _traceConfig.SetIsDelete(_id, false);
    }

    /// <summary>
    /// Filters are deduplicated ignoring case, split on commas and sorted by their first part. Each
    /// one becomes one or three template lines depending on how many parts it has.
    /// </summary>
    private string GetSqlFilters(List<string> curFilters)
    {
        StringBuilder sb = new StringBuilder();
        var sequenceId = 0;
        //filter identical filters
        var traceFilters = curFilters
            .Distinct(StringComparer.InvariantCultureIgnoreCase)
            .Select(l => new Tuple<string, string[]>(l, l.Split(',')))
            .OrderBy(t => t.Item2[0]);

        foreach (var traceFilter in traceFilters.ToList())
        {
            var file = traceFilter.Item1;
            var filterParts = traceFilter.Item2;
            // Anything with fewer than four comma-separated parts is skipped with a warning.
            if (filterParts.Length < 4)
            {
                Trace.TraceWarning($"{_id} wrong filter parameters {file}");
                continue;
            }

            // Exactly four parts: the whole string is appended as is, e.g. "a,b,c,d" gives " ADD
            // EVENT sqlserver.a,b,c,d".
            if (filterParts.Length == 4)
            {
                sb.AppendLine(" ADD EVENT sqlserver." + file);
                continue;
            }

            // sequenceId grows only for filters with more than four parts, so each one gets its
            // own formatted name. Part 3 goes on the first line, parts 4 onward on the second, and
            // parts 0 to 2 plus the name on the third.
            var eventName = string.Format(StringResolver.GetCachedString(1469253689), sequenceId);
            sb.AppendLine(StringResolver.GetCachedString(1469253685) + eventName + StringResolver.GetCachedString(1469254497) + filterParts[3]);
            sb.AppendLine(StringResolver.GetCachedString(1469253668) + eventName + StringResolver.GetCachedString(1469253663) +
                          string.Join(StringResolver.GetCachedString(1469259324), filterParts.Skip(4).ToArray()));
            sb.AppendLine(" ADD EVENT sqlserver." +
                          string.Join(StringResolver.GetCachedString(1469259324), filterParts.Take(3).ToArray()) +
                          StringResolver.GetCachedString(1469259324) + eventName);
            sequenceId++;
        }

        return sb.ToString();
    }

    /// <summary>
    /// Returns true when nothing was saved before, when the number of init infos differs, or when
    /// the flattened event ids or filters differ in content or order. For example, saved events 1,2
    /// against new events 2,1 count as a change.
    /// </summary>
    private bool isChangeInTrace()
    {
        List<TraceInitInfo> prevInitInfos = _traceConfig.ReadInitInfos(_id).ToList();
        if (prevInitInfos == null || !ListHelpers.HasItems(prevInitInfos))
            return true;

        if (prevInitInfos.Count != _newInitInfo.Count)
            return true;
        //get all events to compare sequence
        List<int> prevEventIds = new List<int>();
        List<int> newEvents = new List<int>();
        List<string> prevFilters = new List<string>();
        List<string> newFilters = new List<string>();
        foreach (TraceInitInfo ti in prevInitInfos)
        {
            prevEventIds.AddRange(ti.EventIds);
            prevFilters.AddRange(ti.InitTraceFilters);
        }
        foreach (TraceInitInfo ti in _newInitInfo)
        {
            newEvents.AddRange(ti.EventIds);
            newFilters.AddRange(ti.InitTraceFilters);
        }
        bool sameIncidents = prevEventIds.SequenceEqual(newEvents);
        bool sameFilters = prevFilters.SequenceEqual(newFilters);
        return !sameIncidents || !sameFilters;
    }

    /// <summary>
    /// Keeps the latest position. An equal time leaves the current position in place.
    /// </summary>
    private void UpdateTracePosition(TracePosition tracePosition)
    {
        if (_tracePosition == null || tracePosition.Time > _tracePosition.Time)
            _tracePosition = tracePosition;
    }

    /// <summary>
    /// If the saved log path differs from the current active directory and the session at the saved
    /// path is still open, it is deleted in cleanup mode. Any exception here is only traced, so
    /// HasPending continues.
    /// </summary>
    private void CheckActivityStatus()
    {
        string prevActiveLogPath = String.Empty;
        string existingDir = String.Empty;
        try
        {
            prevActiveLogPath = _traceConfig.GetLogPath(_id);

            existingDir = GetActiveDirectory();
            if (prevActiveLogPath.Equals(existingDir))
                return;
            Trace.TraceInformation($"Start Trace {_id} in CheckActivityStatus existingDir={prevActiveLogPath}");

            GetHistoryStatus(prevActiveLogPath, out bool traceOpen);
            if (traceOpen)
                DeleteExtendedEventsSession(true, prevActiveLogPath);
        }
        catch (Exception ex)
        {
            Trace.TraceError($"{_id} error {ex} in CheckActivityStatus with prevActiveLogPath={prevActiveLogPath}");
        }
    }
    #region Read Storge
    public bool TryDequeue(out SqlEvent storageEvent, out TracePosition tracePosition)
    {
        // The first call fixes _beginTime as the upper time bound for every fetch. It then sleeps
        // _timeShift so later rows are not stamped within the clock's precision of that bound.
        if (!_beginTime.HasValue)
        {
            _beginTime = GetServerTime();
            Thread.Sleep(_timeShift);
            //wait for clock precision error resolution 
        }

        if (!_clockOffset.HasValue)
        {
            // Computed once from two server time reads and written to the trace log.
            _clockOffset = GetServerTime() - GetSqlServerTime();
            Trace.TraceInformation($"Start Trace {_id} to read from storage with clock offset={_clockOffset.Value}");
        }

        // With no position, a (MinValue, 0) position, or nothing registered, no rows are read. The
        // caller gets position (_beginTime, 0), and storage is marked read.
        if (StorageMustBeValid() || !_doStart)
        {
            _storageRead = true;
            storageEvent = null;
            tracePosition = new TracePosition(_beginTime.Value, 0);
            Trace.TraceInformation($"Start Trace {_id} in exit due to late _beginTime={_beginTime} or storage must be valid or not _doStart={_doStart}");
            return false;
        }

        int counterInFetch;
        bool stopRequestet = _stopRequest.IsCancellationRequested;
        // A database fetch happens only when no stop was requested, storage is not marked read,
        // and the queue is empty.
        if (!stopRequestet && !_storageRead && !_events.Any())
        {
            Trace.TraceInformation($"Start Trace {_id} in fetch when _tracePosition={_tracePosition}");
            using (var cw = _connectionFactory.CreateConnection(_server))
            {
                cw.Open();
                using (var sqlCommand = CreateSelectStorageCommand(cw.SqlConnection))
                {
                    sqlCommand.CommandTimeout = 600;
                    using (SqlDataReader dataReader = sqlCommand.ExecuteReader())
                    {
                        counterInFetch = 0;
                        while (dataReader.Read() && !stopRequestet)
                        {
                            counterInFetch++;
                            SqlEvent se = ReadSqlEvent(dataReader);
                            // Rows 1 to 19 are skipped if their sequence id was in the previous
                            // batch's tail. From row 20 on every row is enqueued, and row 20
                            // clears the old tail so that rows past 9980 can form the new one.
                            if (counterInFetch >= LastSequenceIdsCount ||
                                !_lastSequenceIds.Contains(se.EventSequence))
                            {
                                _events.Enqueue(se);
                                if (counterInFetch == LastSequenceIdsCount)
                                    _lastSequenceIds.Clear();
                                if (counterInFetch > MaxCount - LastSequenceIdsCount)
                                    _lastSequenceIds.Add(se.EventSequence);
                                // Cancellation is rechecked only after enqueued rows. A stop ends
                                // the loop early, and the rows already queued are still served.
                                stopRequestet = _stopRequest.IsCancellationRequested;
                            }
                        }
                    }
                }
            }

            // A short batch, such as 120 rows, means storage is drained. A full batch of 10000
            // leaves it unread, so another fetch can follow.
            _storageRead = counterInFetch < MaxCount;
        }

        if (_events.Any())
        {
            storageEvent = _events.Dequeue();
            // Each event handed out moves _tracePosition to its start time and sequence, which
            // becomes the lower bound of the next query.
            _tracePosition = GetTracePosition(storageEvent);
            tracePosition = _tracePosition;
            return true;
        }

        //queue is emty we need new query to be executed
        _storageRead = true;
        // An empty queue marks storage read, so later calls return false with the last position
        // and no further fetch.
        storageEvent = null;
        tracePosition = _tracePosition;
        Trace.TraceInformation($"Start Trace {_id} no new events from db fetch queue at exit out stopRequest={stopRequestet}");
        return false;
    }
    #endregion

    #region StartTraceHelpers

    /// <summary>
    /// Returns true when obsoleteDir's file title starts with _aolDbInstanceName and its directory
    /// equals validPath, compared ignoring case and trailing backslashes, or when validPath is
    /// empty. For example, "D:\X\name_0.xel" against "D:\X\" compares "D:\X" with "D:\X".
    /// </summary>
    private bool ValidatePathExistence(string validPath, string obsoleteDir)
    {
        if (!String.IsNullOrEmpty(obsoleteDir))
        {
            string fileTitle = Path.GetFileNameWithoutExtension(obsoleteDir);
            string dirPath = Path.GetDirectoryName(obsoleteDir);

            if (dirPath != null)
#pragma warning disable S3067
                if (fileTitle.StartsWith(_aolDbInstanceName) && (String.IsNullOrEmpty(validPath) || dirPath.Equals(validPath.TrimEnd('\\'), StringComparison.InvariantCultureIgnoreCase)))
#pragma warning restore S3067
                    return true;
        }
        return false;
    }

    /// <summary>
    /// Reads the server's CURRENT_TIMESTAMP over a fresh connection with a 600-second timeout.
    /// </summary>
    private DateTime GetSqlServerTime()
    {
        using (ISqlConnectionWrapper cw = _connectionFactory.CreateConnection(_server))
        {
            cw.Open();
            using (SqlCommand sl = new SqlCommand($"SELECT Current_TimeStamp as [{@"date"}]", cw.SqlConnection))
            {
                sl.CommandTimeout = 600;
                return (DateTime)sl.ExecuteScalar();
            }
        }
    }

    /// <summary>
    /// Reads the server's CURRENT_TIMESTAMP in the same way.
    /// </summary>
    private DateTime GetServerTime()
    {
        using (ISqlConnectionWrapper cw = _connectionFactory.CreateConnection(_server))
        {
            cw.Open();
            using (SqlCommand sl = new SqlCommand("SELECT Current_TimeStamp as [date]", cw.SqlConnection))
            {
                sl.CommandTimeout = 600;
                return (DateTime)sl.ExecuteScalar();
            }
        }
    }
    #endregion

    #region routine
    /// <summary>
    /// Each command opens and disposes its own connection, so no connection is held between steps.
    /// </summary>
    private void ExecuteSqlNonQuery(string query)
    {
        using (ISqlConnectionWrapper cw = _connectionFactory.CreateConnection(_server))
        {
            cw.Open();
            using (SqlCommand sqlCommand = new SqlCommand(query, cw.SqlConnection))
            {
                sqlCommand.CommandTimeout = 600;
                sqlCommand.ExecuteNonQuery();
            }
        }
    }

    private SqlCommand CreateSelectStorageCommand(SqlConnection sqlConnection)
    {
        // The storage path is the active directory plus the instance-name prefix and a fixed
        // suffix.
        string tableFullName = Path.Combine(GetActiveDirectory(),
            _aolDbInstanceName + StringResolver.GetCachedString(1469254726));
        string wherePeriodConstraint = String.Empty;
        string wherePeriodEarliestTime = "[dateAdded]", wherePeriodLatestTime = "[dateAdded]2";
        // Without a usable position there is no WHERE clause and no parameters, so the query reads
        // from the start of storage.
        bool cond = _tracePosition == null || _tracePosition.Time.Equals(DateTime.MinValue);
        if (!cond)
        {
            wherePeriodConstraint = @"WHERE [dateAdded]2 >= @" + wherePeriodEarliestTime + @" and [dateAdded]2 Is Not Null and [dateAdded] Is Not Null and [dateAdded] <= @" +
                                    wherePeriodLatestTime;
        }

        string command = string.Format(StringResolver.GetCachedString(1469252582), MaxCount, tableFullName, wherePeriodConstraint);

        SqlCommand sqlCommand = new SqlCommand(command, sqlConnection);

        if (!cond)
        {
            sqlCommand.Parameters.Add(wherePeriodEarliestTime, SqlDbType.DateTime);
            // After the first command the lower bound is pulled back by _timeShift. For example,
            // 10:00:00.010 becomes 10:00:00.006. Rows repeated by this overlap are dropped through
            // _lastSequenceIds.
            DateTime deltaTime = _initTraceDone ? _tracePosition.Time : _tracePosition.Time - _timeShift;
            sqlCommand.Parameters[wherePeriodEarliestTime].Value = deltaTime;
            sqlCommand.Parameters.Add(wherePeriodLatestTime, SqlDbType.DateTime);
            // The upper bound stays at _beginTime, so rows written after the first TryDequeue call
            // are outside every query.
            sqlCommand.Parameters[wherePeriodLatestTime].Value = _beginTime;
        }
        _initTraceDone = false;

        return sqlCommand;
    }

    /// <summary>
    /// A database null becomes default(T), such as 0 for int or null for string. Any other value is
    /// cast directly.
    /// </summary>
    private T GetNullableValue<T>(object obj)
    {
        if (obj == DBNull.Value)
            return default(T);
        return (T)obj;
    }

    private TracePosition GetTracePosition(SqlEvent e)
    {
        return new TracePosition(e.StartTime, e.EventSequence);
    }

    /// <summary>
    /// True when there is no position or it equals (DateTime.MinValue, 0). TryDequeue then skips
    /// reading storage.
    /// </summary>
    private bool StorageMustBeValid()
    {
        if (_tracePosition == null)
            return true;
        bool cond = _tracePosition.Time.Equals(DateTime.MinValue);
        return cond && _tracePosition.Sequence == 0;
    }
    #endregion
}
