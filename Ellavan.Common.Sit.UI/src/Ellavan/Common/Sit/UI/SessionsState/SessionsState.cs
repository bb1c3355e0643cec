/*
 * Keeps an in-memory map of per-container session state that callers read as cloned copies, change
 * through locked update methods, and flush to storage through a caching writer proxy. Every
 * mutation runs under one monitor lock and sets the dirty flag, and Save writes the whole map and
 * clears the flag. When a container's sessions are set, the time its zero session last completed
 * is derived by comparing the incoming zero session with the version already held in memory, or
 * with the one the reader returns from the status file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Collections.Generic;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.LockPolicy;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.UI.ExtensionsAndHelpers;
using Ellavan.Common.Sit.UI.SessionsState.Reader;
using Ellavan.Common.Sit.UI.SessionsState.Writer;
using Ellavan.Common.Sit.UI.SessionsState.Writer.Proxy;

namespace Ellavan.Common.Sit.UI.SessionsState
{
    public class SessionsState : ISessionsState, IContainerSessionsMapProvider
    {
        /// <summary>
        /// Holds the authoritative state and is touched only under lockPolicy; the writer receives
        /// this live map on Save.
        /// </summary>
        private readonly IDictionary<ContainerKey, ContainerSessionsStateExtended> containerSessionsMap;
        private readonly ISessionsStateWriter writer;
        private readonly ISessionStateReader reader;
        /// <summary>
        /// Guards only the in-memory map; the status file has its own lock policy, which is passed
        /// to the reader and writer.
        /// </summary>
        private readonly ILockPolicy lockPolicy;
        /// <summary>
        /// Set by every mutation and cleared only after a successful write in Save, so a failed
        /// write leaves it set for the next Save.
        /// </summary>
        private bool dirty;

        public SessionsState(IProvider<IConfigServer> configServerProvider, string auditedSystemId, ILockPolicy sitStatusFileLockPolicy)
        {
            lockPolicy = new MonitorResourceLock();
            containerSessionsMap = new Dictionary<ContainerKey, ContainerSessionsStateExtended>();
            reader = new SessionStateReader(auditedSystemId, configServerProvider, sitStatusFileLockPolicy);
            // The reader is shared with the writer, and the caching proxy skips writes whose
            // content equals what it last wrote.
            writer = new SessionsStateWriterCachingProxy(new SessionsStateWriter(configServerProvider, auditedSystemId, reader, sitStatusFileLockPolicy));
            dirty = false;
        }

        public IDictionary<ContainerKey, ContainerSessionsState> Get()
        {
            // Callers get clones, so changing the result never alters the internal map.
            return GetContainerSessionsMapCopy();
        }

        public void RemoveContainerState(ContainerKey containerKey)
        {
            Throw.IfNull(containerKey, "containerKey");
            using (new AutoLock(lockPolicy))
            {
                if (!containerSessionsMap.ContainsKey(containerKey))
                    return;
                containerSessionsMap.Remove(containerKey);
                dirty = true;
            }
        }

        public void UpdateHistoricalSessionState(ContainerKey containerKey, DateTime sessionTime, SessionState sessionState)
        {
            Throw.IfNull(containerKey, "containerKey");
            // Historical entries are keyed by times without seconds, so the incoming time must be
            // truncated the same way to find its entry.
            var sessionTimeNoSeconds = sessionTime.DiscardSeconds();
            using (new AutoLock(lockPolicy))
            {
                // This method only replaces an existing historical entry; an unknown container or
                // session time is silently ignored.
                if (!containerSessionsMap.ContainsKey(containerKey))
                    return;
                if (!containerSessionsMap[containerKey].HistoricalSessionsState.ContainsKey(sessionTimeNoSeconds))
                    return;

                containerSessionsMap[containerKey].HistoricalSessionsState[sessionTimeNoSeconds] = sessionState;
                dirty = true;
            }
        }

        public void SetOrAddContainerSessions(ContainerKey containerKey, ContainerSessionsState containerSessions)
        {
            Throw.IfNull(containerKey, "containerKey");
            Throw.IfNull(containerSessions, "containerSessions");
            using (new AutoLock(lockPolicy))
            {
                DateTime lastCompletedDateTime = GetContainerLastCompletedDateTime(containerKey, containerSessions.ZeroSessionDateTime, containerSessions.ZeroSessionState);
                //If the session is still ongoing lastCompitedDateTime is DateTime.MinValue.
                //This value will lead to a discrepancy between saved file and saved internal state.

                containerSessionsMap[containerKey] = new ContainerSessionsStateExtended(containerSessions, lastCompletedDateTime);
                dirty = true;
            }
        }

        public void RemoveUnavailableContainers(ICollection<ContainerKey> availableContainers, ICancellationToken cancellationToken)
        {
            var availableContainers2 = availableContainers;
            // Iterating a copy lets RemoveContainerState change the real map, and it takes the
            // lock itself for each key; cancellation ends the loop early.
            var containerSessionsMapCopy = GetContainerSessionsMapCopy();
            foreach (var containerKey in containerSessionsMapCopy.Select(pair => pair.Key)
                                                            .Where(r => !availableContainers2.Contains(r)).ToCancellableEnumerable(cancellationToken))
            {
                RemoveContainerState(containerKey);
            }
            // Stored data for containers that are no longer available is removed through the
            // writer as well as from memory.
            writer.RemoveDeletedContainers(availableContainers2, cancellationToken);
            dirty = true;
        }

        public void Save()
        {
            // Even when dirty, the caching proxy may skip the actual file write if the content
            // matches what it last wrote.
            if (!dirty) 
                return;
            using (new AutoLock(lockPolicy))
            {
                writer.WriteSessionsState(containerSessionsMap);
                dirty = false;
            }
        }

        private DateTime GetContainerLastCompletedDateTime(ContainerKey containerKey, DateTime zeroSessionDateTime, SessionState zeroSessionState)
        {
            // A zero session that has no time or is not Complete has no completion time, so
            // MinValue is returned.
            if (containerKey == null || zeroSessionDateTime == DateTime.MinValue || 
                zeroSessionState != SessionState.Complete)
                return DateTime.MinValue;
            DateTime saveZeroSessionDateTime;
            DateTime saveZeroSessionLastCompletedDateTime;
            SessionState saveZeroSessionState;
            // The previously known zero session comes from memory if this container is already
            // tracked, and otherwise from the status file through the reader.
            if (containerSessionsMap.ContainsKey(containerKey))
            {
                var savedValue = containerSessionsMap[containerKey];
                saveZeroSessionDateTime = savedValue.ZeroSessionDateTime;
                saveZeroSessionLastCompletedDateTime = savedValue.ZeroSessionLastCompletedDateTime;
                saveZeroSessionState = savedValue.ZeroSessionState;
            }
            else
            {
                var zeroSessionStateFromFile = reader.GetZeroSessionState(containerKey);
                saveZeroSessionDateTime = zeroSessionStateFromFile.SessionDateTime;
                saveZeroSessionLastCompletedDateTime = zeroSessionStateFromFile.LastCompletedDateTime;
                saveZeroSessionState = zeroSessionStateFromFile.UploadStatus;
            }
            // A zero session that is newly Complete, or complete at a different time, is stamped
            // with the current UTC time.
            if (saveZeroSessionState != SessionState.Complete || !zeroSessionDateTime.EqualsUpToSeconds(saveZeroSessionDateTime))
                return DateTime.UtcNow;

            // For an unchanged completed session, the earlier stamp is kept. If the saved session
            // at time A was stamped S and the incoming one is also Complete at A, S is returned;
            // if no stamp was saved, the current UTC time is used.
            if (saveZeroSessionState == SessionState.Complete && 
                saveZeroSessionDateTime.EqualsUpToSeconds(zeroSessionDateTime))
                return saveZeroSessionLastCompletedDateTime.EqualsUpToSeconds(DateTime.MinValue)
                    ? DateTime.UtcNow
                    : saveZeroSessionLastCompletedDateTime;

            return DateTime.MinValue;
                     
        }

        private IDictionary<ContainerKey, ContainerSessionsState> GetContainerSessionsMapCopy()
        {
            using (new AutoLock(lockPolicy))
            {
                // Each value is cloned and exposed as its base type, so the extended completion
                // time never reaches callers as a live reference.
                return new Dictionary<ContainerKey, ContainerSessionsState>(containerSessionsMap.ToDictionary(pair => pair.Key, pair=> (ContainerSessionsState)pair.Value.Clone()));
            }
        }
    }
}
