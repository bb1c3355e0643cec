/*
 * Keeps a persistent map from a session Guid to an ItemInfo value and type in a text file, with
 * one escaped three-field line per session. Each public operation runs under the injected lock
 * policy and does a full read-modify-write. ReadSessionsMapState loads every line into a fresh
 * dictionary, the operation changes it, and SaveSessionsMap rewrites the whole file. No map is
 * cached between calls, so the file is the only shared state, and the lock keeps concurrent add
 * and remove calls from losing each other's changes. A failed read stops the operation without
 * saving, and a failed write is only logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Ellavan.UAVR.ServerLib;
using Ellavan.UAVR.Common.EventLog;
using Ellavan.UAVR.AuditArchive;
using Ellavan.UAVR.ServerLib.Helpers;
using UAVR.Common; 

namespace UAVRServer
{
    partial class SessionsMap : ISessionsMap
    {
        /// <summary>
        /// Only fileName and logger are checked. lockPolicy and eventLogger are stored as given and
        /// are first used when a lock is taken or a file error is reported.
        /// </summary>
        public SessionsMap(string fileName, ILockPolicy lockPolicy, ILogger logger, ILogWriter eventLogger)
        {
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentNullException("fileName");

            if (logger == null)
                throw new ArgumentNullException("logger");

            _sessionMapFileName = fileName;
            _logger = logger;
            _eventLogger = eventLogger;
            m_lockPolicy = lockPolicy;
        }

        public void AddSession(Guid guid, ItemInfo itemInfo)
        {
            ExecuteFuncUnderLock(delegate
            {
                IDictionary<Guid, ItemInfo> map = ReadSessionsMapState();
                // A null map means the file could not be read, so nothing is added and the file is
                // left as it was.
                if (map == null)
                    return;

                // An existing entry is never overwritten: the call logs a warning with the new
                // values and skips the save, so the file keeps the old values.
                if (map.ContainsKey(guid))
                {
                    _logger.Warning(String.Format("Cannot add session {0} to sessions map because its already exist with values {1}", guid, itemInfo));
                }
                else
                {
                    map.Add(guid, itemInfo);
                    _logger.Info(String.Format("Added session {0} values {1}", guid, itemInfo));

                    SaveSessionsMap(map);
                }
            });
        }

        public ItemInfo GetItemInfo(Guid guid)
        {
            // Returns null both when the session is absent and when the file could not be read, so
            // callers cannot tell these cases apart.
            return ExecuteFuncUnderLock(() =>
            {
                IDictionary<Guid, ItemInfo> map = ReadSessionsMapState();
                if (map == null)
                    return null;

                if (map.ContainsKey(guid))
                {
                    ItemInfo activityInfo = map[guid];
                    _logger.Info(String.Format("Retrieve session values {0} for session {1}", activityInfo, guid));

                    return activityInfo;
                }

                _logger.Info(String.Format("Session {0} is not included into sessions map", guid));
                return null;
            });
        }

        public void RemoveSession(Guid guid)
        {
            ExecuteFuncUnderLock(delegate
            {
                IDictionary<Guid, ItemInfo> map = ReadSessionsMapState();
                if (map == null)
                    return;

                if (map.ContainsKey(guid))
                {
                    _logger.Info(String.Format("Removing session {0} from sessions map", guid));
                    map.Remove(guid);
                }

                // The file is rewritten even when the guid was not present, which re-saves the
                // lines that parsed and drops any that were skipped for not having three parts.
                SaveSessionsMap(map);
            });
        }

        private IDictionary<Guid, ItemInfo> ReadSessionsMapState()
        {
            IDictionary<Guid, ItemInfo> result = new Dictionary<Guid, ItemInfo>();
            try
            {
                // A missing file counts as an empty map, so the first successful AddSession
                // creates the file when it saves.
                if (!File.Exists(_sessionMapFileName))
                    return result;

                // Lines that do not split into exactly three parts are skipped. An exception in
                // parsing or adding ends the read, and no map is returned.
                foreach (var line in File.ReadAllLines(_sessionMapFileName))
                {
                    KeyValuePair<Guid, ItemInfo> activityInfo;
                    if (TryParseActivityInfo(line, out activityInfo))
                    {
                        result.Add(activityInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                // Read errors are logged and null is returned, so callers do not save over the file.
                _logger.Warning(String.Format("Sessions map file read error {0}", ex));

                _eventLogger.AppendRecord(EventsHelper.GetCommonWarningWithoutMoEvent(
                    String.Format(StringResources.UnableToReadSessionsMapFile, ex.Message)));
                return null;

            }
            return result;
        }

        private void SaveSessionsMap(IDictionary<Guid, ItemInfo> values)
        {
            try
            {
                // Each entry becomes one line from BuildActivityInfoLine, in the same field order
                // that TryParseActivityInfo reads.
                var strbldr = new StringBuilder();
                foreach (var keyValue in values)
                {
                    strbldr.AppendLine(BuildActivityInfoLine(keyValue));
                }

                // WriteAllText replaces the whole file; with an empty map it leaves an empty file
                // rather than deleting it.
                File.WriteAllText(_sessionMapFileName, strbldr.ToString());
            }
            catch (Exception ex)
            {
                // Write errors are not rethrown, so the caller's change is lost while the file
                // keeps whatever it held before.
                _logger.Warning(String.Format("Sessions map file write error {0}", ex));

                _eventLogger.AppendRecord(EventsHelper.GetCommonWarningWithoutMoEvent(
                    String.Format(StringResources.UnableToSaveSessionsMapFile, ex.Message)));

            }
        }

        private bool TryParseActivityInfo(string line, out KeyValuePair<Guid, ItemInfo> result)
        {
            // Expected field order is guid, ItemValue, ItemType, matching the array joined in
            // BuildActivityInfoLine.
            var parts = StringEscapeUtils.SplitEscapeString(line);
            if (parts.Length == 3)
            {
                result = new KeyValuePair<Guid, ItemInfo>
                    (new Guid(parts[0]), new ItemInfo
                    {
                        ItemValue = parts[1],
                        ItemType = parts[2]
                    });

                return true;
            }

            // On failure the out value is a default pair with Guid.Empty and a null ItemInfo,
            // which ReadSessionsMapState does not add.
            result = new KeyValuePair<Guid, ItemInfo>();
            return false;
        }

        private string BuildActivityInfoLine(KeyValuePair<Guid, ItemInfo> keyValue)
        {
            // The Guid is written in its default string form, which new Guid(string) in
            // TryParseActivityInfo accepts when the file is read back.
            var parts = new[] { 
                keyValue.Key.ToString(), 
                keyValue.Value.ItemValue, 
                keyValue.Value.ItemType 
            };

            return StringEscapeUtils.JoinUnescapeData(parts);
        }

        /// <summary>
        /// Lock is taken before the try, so Unlock runs only after Lock has returned. Unlock also
        /// runs when the action throws, and the exception then passes on to the caller.
        /// </summary>
        public TResult ExecuteFuncUnderLock<TResult>(Func<TResult> action)
        {
            TResult result;
            m_lockPolicy.Lock();
            try
            {
                result = action();
            }
            finally
            {
                m_lockPolicy.Unlock();
            }
            return result;
        }

        /// <summary>
        /// Path of the map file; every read and write in this class goes to this one file.
        /// </summary>
        readonly string _sessionMapFileName;
        readonly ILogger _logger;
        private readonly ILogWriter _eventLogger;
        private readonly ILockPolicy m_lockPolicy;
    }
}
