/*
 * Tracks, for each snapshot key, which operations currently hold that snapshot, as a combinable
 * flag value in a dictionary guarded by one lock, so concurrent tasks see a consistent view. Each
 * TryLock method checks the current flags and either records its own operation and returns true,
 * or returns false and leaves the state unchanged. A successful TryLock is expected to be followed
 * by the matching Unlock method. Creating and removing need the key to have no entry, copying is
 * blocked only by creating and removing, and uploading is blocked by any of the four operations,
 * including another upload.
 */
using Common.Logging;
using Ellavan.Spa.Common.Sit.Catalog.SnapshotHolder;
using System.Collections.Generic;
using System.Text;

namespace Ellavan.Spa.Common.Sit.Task.Container
{
    internal class AicSessionSnapshotsSynchronizer
    {
        /// <summary>
        /// Guards every read and write of _snapshotStatuses, since the dictionary itself is not
        /// synchronized.
        /// </summary>
        private object _lock;
        /// <summary>
        /// Holds only keys that some operation currently holds. The values are bitwise
        /// combinations, so a copy and an upload can be recorded together on one key.
        /// </summary>
        private Dictionary<SnapshotKey, AicSnapshotStatus> _snapshotStatuses;

        public AicSessionSnapshotsSynchronizer()
        {
            _snapshotStatuses = new Dictionary<SnapshotKey, AicSnapshotStatus>();
            _lock = new object();
        }

        private static readonly ILog LOGGER = LogManager.GetLogger(typeof(AicSessionSnapshotsSynchronizer));

        /// <summary>
        /// True when every bit of expectedStatus is set in currentStatus. For example,
        /// Uploading|Copy contains Copy, so single flags can be tested inside combined values.
        /// </summary>
        private static bool IsSnapshotStatus(AicSnapshotStatus currentStatus, AicSnapshotStatus expectedStatus)
        {
            return (currentStatus & expectedStatus) == expectedStatus;
        }

        public AicSnapshotStatus GetSnapshotStatus(SnapshotKey snapshotKey)
        {
            lock (_lock)
            {
                if (_snapshotStatuses.TryGetValue(snapshotKey, out var status))
                {
                    return status;
                }
                else
                {
                    // A key with no entry is not held by any operation.
                    return AicSnapshotStatus.Unknown;
                }
            }
        }

        public bool TryLockSnapshotForCreating(SnapshotKey snapshotKey)
        {
            lock (_lock)
            {
                // Any entry, whatever its flags, blocks creating, so a create never overlaps a
                // copy, upload, removal or another create.
                if (_snapshotStatuses.ContainsKey(snapshotKey))
                {
                    LOGGER.Debug($"Snapshot {snapshotKey} is busy already. Try lock failed.");
                    // history is busy already
                    return false;
                }
                else
                {
                    LOGGER.Debug($"Switched snapshot into creating mode: {snapshotKey}.");
                    _snapshotStatuses.Add(snapshotKey, AicSnapshotStatus.Creating);
                    return true;
                }
            }
        }

        public bool TryLockSnapshotForRemoving(SnapshotKey snapshotKey)
        {
            lock (_lock)
            {
                // Same rule as creating: removal can start only when the key has no entry at all.
                if (_snapshotStatuses.ContainsKey(snapshotKey))
                {
                    LOGGER.Debug($"Snapshot {snapshotKey} is busy already. Waiting for unlock...");
                    // try until history will be free
                    return false;
                }
                else
                {
                    LOGGER.Debug($"Switched snapshot into removing mode: {snapshotKey}.");
                    _snapshotStatuses.Add(snapshotKey, AicSnapshotStatus.Removing);
                    return true;
                }
            }
        }

        // from AuditDB snapshots to Aic Session Database
        public bool TryLockSnapshotForCopyToAicSession(SnapshotKey snapshotKey)
        {
            lock (_lock)
            {
                if (_snapshotStatuses.TryGetValue(snapshotKey, out AicSnapshotStatus snapshotStatus))
                {
                    // Existing copy or upload flags do not block. A copy can overlap an upload,
                    // and a second copy ORs in a bit that is already set, so the value does not
                    // change.
                    if (IsSnapshotStatus(snapshotStatus, AicSnapshotStatus.Creating)
                        || IsSnapshotStatus(snapshotStatus, AicSnapshotStatus.Removing))
                    {
                        LOGGER.Debug($"Snapshot {snapshotKey} is busy already. Waiting for unlock...");
                        return false;
                    }
                    else
                    {
                        LOGGER.Debug($"Switched snapshot into 'copy to temp' mode: {snapshotKey}.");
                        _snapshotStatuses[snapshotKey] = _snapshotStatuses[snapshotKey] | AicSnapshotStatus.CopyToAicSession;
                        return true;
                    }
                }
                else
                {
                    LOGGER.Debug($"Switched snapshot into 'copy to temp' mode: {snapshotKey}.");
                    _snapshotStatuses.Add(snapshotKey, AicSnapshotStatus.CopyToAicSession);
                    return true;
                }
            }
        }

        // from Temporary (Aic Session) Database to target SQL Audit DB
        public bool TryLockSnapshotForUploadingToDatabase(SnapshotKey snapshotKey)
        {
            lock (_lock)
            {
                if (_snapshotStatuses.TryGetValue(snapshotKey, out AicSnapshotStatus snapshotStatus))
                {
                    // An upload can start while nothing else holds the key, or before a copy
                    // begins. It cannot start while a copy is recorded and not yet unlocked.
                    if (IsSnapshotStatus(snapshotStatus, AicSnapshotStatus.Creating)
                        || IsSnapshotStatus(snapshotStatus, AicSnapshotStatus.Removing)
                        || IsSnapshotStatus(snapshotStatus, AicSnapshotStatus.UploadingToDatabase)
                        || IsSnapshotStatus(snapshotStatus, AicSnapshotStatus.CopyToAicSession))
                    {
                        LOGGER.Debug($"Snapshot {snapshotKey} is busy already or has been copied to target database successfully. Waiting for unlock...");
                        return false;
                    }
                    else
                    {
                        LOGGER.Debug($"Switched snapshot into 'copy to target Audit DB' mode: {snapshotKey}.");
                        _snapshotStatuses[snapshotKey] = _snapshotStatuses[snapshotKey] | AicSnapshotStatus.UploadingToDatabase;
                        return true;
                    }
                }
                else
                {
                    LOGGER.Debug($"Switched snapshot into 'copy to target Audit DB' mode: {snapshotKey}.");
                    _snapshotStatuses.Add(snapshotKey, AicSnapshotStatus.UploadingToDatabase);
                    return true;
                }
            }
        }

        public void UnlockSnapshotAfterCreating(SnapshotKey snapshotKey)
        {
            lock (_lock)
            {
                // Removing the entry frees the key for every operation, and whatever flags it held
                // are discarded.
                _snapshotStatuses.Remove(snapshotKey);
                LOGGER.Debug($"Snapshot {snapshotKey} was created.");
            }
        }

        public void UnlockSnapshotAfterRemoving(SnapshotKey snapshotKey)
        {
            lock (_lock)
            {
                _snapshotStatuses.Remove(snapshotKey);
                LOGGER.Debug($"Snapshot {snapshotKey} was removed.");
            }
        }

        /// <summary>
        /// Clears only the copy bit when an upload flag is set alongside the copy, else removes the entry.
        /// </summary>
        public void UnlockSnapshotAfterCopyToAicSession(SnapshotKey snapshotKey)
        {
            lock (_lock)
            {
                // Example: an upload records Uploading, then a copy adds Copy. If the copy
                // finishes first, only Copy is cleared, and the entry stays as Uploading until the
                // upload is unlocked.
                if (_snapshotStatuses.TryGetValue(snapshotKey, out var status)
                    && IsSnapshotStatus(status, AicSnapshotStatus.UploadingToDatabase))
                {
                    _snapshotStatuses[snapshotKey] = status & ~AicSnapshotStatus.CopyToAicSession;
                }
                else
                {
                    // Without an upload flag, the entry is dropped whatever copy flag it holds,
                    // which frees the key for all operations.
                    _snapshotStatuses.Remove(snapshotKey);
                }
            }
            // Logged after the lock is released, so this line may appear after other threads'
            // changes to the same key.
            LOGGER.Debug($"Snapshot {snapshotKey} was copied into storage.");
        }

        public void UnlockSnapshotAfterUploadingToDatabase(Catalog.SnapshotHolder.SnapshotKey snapshotKey)
        {
            lock (_lock)
            {
                // unlock for removing
                if (IsSnapshotStatus(_snapshotStatuses[snapshotKey], AicSnapshotStatus.CopyToAicSession)
                    || IsSnapshotStatus(_snapshotStatuses[snapshotKey], AicSnapshotStatus.Removing))
                {
                    _snapshotStatuses[snapshotKey] = _snapshotStatuses[snapshotKey] & ~AicSnapshotStatus.UploadingToDatabase;
                }
                else
                {
                    _snapshotStatuses.Remove(snapshotKey);
                }
            }
            LOGGER.Debug($"Snapshot {snapshotKey} was copied into target Audit database.");
        }

        public override string ToString()
        {
            lock (_lock)
            {
                var sb = new StringBuilder();
                foreach (var pair in _snapshotStatuses)
                {
                    // Each entry is written on its own line as "key - status", preceded by a line
                    // break; with no entries the result is an empty string.
                    sb.AppendLine().Append(pair.Key).Append(' ').Append('-').Append(' ').Append(pair.Value);
                }
                return sb.ToString();
            }
        }
    }
}
