/*
 * Wraps another sessions-state writer and forwards each write or removal only when it would change
 * what this proxy last forwarded. A private dictionary mirrors the containers and states passed to
 * the target. It is updated only after the target call returns, so a call that throws leaves the
 * cache untouched and the same request is forwarded again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Collections.Generic;
using Ellavan.Common.Sit.Keys;

namespace Ellavan.Common.Sit.UI.SessionsState.Writer.Proxy
{
    /// <summary>
    /// This <see cref="ISessionsStateWriter"/> implementation caches data it writes and skips underlying writer calls if
    /// the data is the same as currently cached. Since there is only a few states writing on a per-file basis it ends
    /// up better than adding a tracking of what was and what needs to be written by every consumer of the writer.
    /// </summary>
    public class SessionsStateWriterCachingProxy : ISessionsStateWriter
    {       
        private readonly ISessionsStateWriter target;
        /// <summary>
        /// Starts empty, so the cache reflects only what has passed through this proxy and not the
        /// file's existing contents.
        /// </summary>
        private readonly Dictionary<ContainerKey, ContainerSessionsStateExtended> containerSessionsMap;

        public SessionsStateWriterCachingProxy(ISessionsStateWriter target)
        {
            Throw.IfNull(target, "target");
            this.target = target;
            this.containerSessionsMap = new Dictionary<ContainerKey, ContainerSessionsStateExtended>();
        }

        private static readonly IEqualityComparer<KeyValuePair<ContainerKey, ContainerSessionsStateExtended>> EqualityComparerForContainerSessionsStateExtendedPair = new KeyValuePairEqualityComparer<ContainerKey, ContainerSessionsStateExtended>();

        public void WriteContainerSessionState(ContainerKey containerKey, ContainerSessionsStateExtended sessionsState)
        {
            ContainerSessionsStateExtended savedContainerSessions;
            // A single container is skipped only when a cached entry exists and Equals the new
            // one.
            if (containerSessionsMap.TryGetValue(containerKey, out savedContainerSessions) && savedContainerSessions.Equals(sessionsState))
                return;
            PerformWriteContainerSessionState(containerKey, sessionsState);
        }

        public void WriteSessionsState(IDictionary<ContainerKey, ContainerSessionsStateExtended> map)
        {
            // Both sides are ordered by key Id, so dictionary enumeration order cannot make equal
            // maps compare unequal. Given a cache of {A, B} and a new {B, A} with the same values,
            // nothing is written; adding C triggers a full write.
            var newMap = map.OrderBy(pair => pair.Key.Id);
            var currentMap = containerSessionsMap.OrderBy(pair => pair.Key.Id);
            if (!currentMap.SequenceEqual(newMap, GetEqualityComparer()))
                PerformWriteSessionsState(map);
        }

        public void RemoveContainerSessions(ContainerKey containerKey)
        {
            // Removal is forwarded only for containers this proxy has cached, so a container never
            // written through it is not removed from the target.
            if (!containerSessionsMap.ContainsKey(containerKey))
                return;
            PerformRemoveContainerSessions(containerKey);
        }

        public void RemoveDeletedContainers(ICollection<ContainerKey> availableContainers, ICancellationToken cancellationToken)
        {
            // The target is called only if some cached container is missing from the available
            // set.
            if (containerSessionsMap.Keys.Any(r => !availableContainers.Contains(r)))
                PerformRemoveDeletedContainers(availableContainers, cancellationToken);
        }

        private void PerformWriteContainerSessionState(ContainerKey containerKey, ContainerSessionsStateExtended sessionsState)
        {
            target.WriteContainerSessionState(containerKey, sessionsState);
            // A Clone() of the value is cached instead of the caller's instance, so later changes
            // the caller makes to that instance do not alter the cached copy.
            containerSessionsMap[containerKey] = (ContainerSessionsStateExtended)sessionsState.Clone();
        }

        private void PerformWriteSessionsState(IDictionary<ContainerKey, ContainerSessionsStateExtended> map)
        {
            target.WriteSessionsState(map);
            // After a full write the cache is rebuilt to match the map exactly, dropping
            // containers that are absent from it.
            containerSessionsMap.Clear();
            foreach (var kvp in map)
                containerSessionsMap[kvp.Key] = (ContainerSessionsStateExtended)kvp.Value.Clone();
        }

        private void PerformRemoveContainerSessions(ContainerKey containerKey)
        {
            target.RemoveContainerSessions(containerKey);
            containerSessionsMap.Remove(containerKey);
        }

        private void PerformRemoveDeletedContainers(ICollection<ContainerKey> availableContainers, ICancellationToken cancellationTokenk)
        {
            target.RemoveDeletedContainers(availableContainers, cancellationTokenk);
            // ToList takes a snapshot of the keys, because a dictionary cannot be changed while
            // its Keys are enumerated.
            foreach (var containerId in containerSessionsMap.Keys.Where((r => !availableContainers.Contains(r))).ToList())
                containerSessionsMap.Remove(containerId);
        }

        private static IEqualityComparer<KeyValuePair<ContainerKey, ContainerSessionsStateExtended>> GetEqualityComparer()
        {
            return EqualityComparerForContainerSessionsStateExtendedPair;
        }
    }
}
