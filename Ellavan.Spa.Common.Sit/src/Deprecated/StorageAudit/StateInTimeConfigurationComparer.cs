/*
 * Compares a stored state configuration with a command configuration and fills two lists.
 * Containers on the command side that differ from the state side contribute their extra sessions
 * to SnapshotsForUpload. Containers on the state side that differ from the command side contribute
 * their sessions missing from the command to SnapshotsForDelete. Containers are matched across
 * sides by ContainerGuid, and sessions are compared with StateInTimeSessionEqualityComparer. The
 * lists are never cleared, so repeated IdentifyModifications calls add to earlier results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Spa.Common.Sit.Deprecated.StorageAuditConfiguration.StateInTime.Comparer;
using Ellavan.Spa.Common.Sit.Deprecated.StorageAuditConfiguration.StateInTime.Configuration;

namespace Ellavan.Spa.Common.Sit.Deprecated.StorageAudit
{
    public class StateInTimeConfigurationComparer
    {
        private List<StateInTimeContainerInfo> _snapshotsForUpload = new List<StateInTimeContainerInfo>();
        public List<StateInTimeContainerInfo> SnapshotsForUpload
        {
            get { return _snapshotsForUpload; }
            private set { _snapshotsForUpload = value; }
        }

        private List<StateInTimeContainerInfo> _snapshotsForDelete = new List<StateInTimeContainerInfo>();
        public List<StateInTimeContainerInfo> SnapshotsForDelete
        {
            get { return _snapshotsForDelete; }
            private set { _snapshotsForDelete = value; }
        }

        public void IdentifyModifications(StateInTimeStateConfiguration sitState, StateInTimeCommandConfiguration sitCommand)
        {
            FindModifiedContainers(sitState, sitCommand);
        }

        private void FindModifiedContainers(StateInTimeStateConfiguration oldStateConfig, StateInTimeCommandConfiguration newStateConfig)
        {
            // Holds command-side containers with no equal container in the state config, as judged
            // by StateInTimeContainerEqualityComparer. These feed the upload list, while the next
            // variable feeds the delete list.
            var deletedContainers = newStateConfig.DatabaseContainers.Except(oldStateConfig.DatabaseContainers, new StateInTimeContainerEqualityComparer()).ToList();

            var newContainers = oldStateConfig.DatabaseContainers.Except(newStateConfig.DatabaseContainers, new StateInTimeContainerEqualityComparer()).ToList();

            // Run through new, yet unsaved snapshots
            foreach (var container in deletedContainers)
            {
                // Example: command container G has sessions Z, A and B with zero session Z, and
                // state container G has Z and A. Only B is returned. With no state container G,
                // all of Z, A and B are returned.
                List<StateInTimeSessionInfo> newSessions = FindSessions(container, oldStateConfig.DatabaseContainers).ToList();
                // A container whose differences leave no sessions produces no snapshot.
                if (!newSessions.Any())
                    continue;

                // The snapshot carries the command-side container's guid and zero session id, with
                // only the differing sessions.
                var newSnapshot = new StateInTimeContainerInfo { ContainerGuid = container.ContainerGuid, ZeroSessionIdentificator = container.ZeroSessionIdentificator };
                newSnapshot.Sessions.AddRange(newSessions);
                SnapshotsForUpload.Add(newSnapshot);
            }

            // Run through new, yet unsaved snapshots to be deleted
            foreach (var container in newContainers)
            {
                // Mirror of the upload case: the result is the state-side sessions that the
                // same-guid command container lacks, or all of them if the command has no such
                // container.
                var removedSessions = FindSessions(container, newStateConfig.DatabaseContainers).ToList();
                if (removedSessions.Any())
                {
                    var removedSnapshot = new StateInTimeContainerInfo
                        {
                            ContainerGuid = container.ContainerGuid,
                            ZeroSessionIdentificator = container.ZeroSessionIdentificator
                        };
                    removedSnapshot.Sessions.AddRange(removedSessions);
                    SnapshotsForDelete.Add(removedSnapshot);
                }
            }
        }

        private IEnumerable<StateInTimeSessionInfo> FindSessions(StateInTimeContainerInfo container, IEnumerable<StateInTimeContainerInfo> containers)
        {
            return FindNewSessions(container, containers);
        }

        private IEnumerable<StateInTimeSessionInfo> FindInsertedSessions(StateInTimeContainerInfo container, IEnumerable<StateInTimeSessionInfo> sessions)
        {
            // Removes the container's own zero session, compared by Identificator.Equals.
            return sessions
                .Where(s => !s.Identificator.Equals(container.ZeroSessionIdentificator));
        }

        private IEnumerable<StateInTimeSessionInfo> FindNewSessions(StateInTimeContainerInfo container, IEnumerable<StateInTimeContainerInfo> containers)
        {
            // Only the first container with a matching guid is used; any later duplicates are
            // ignored.
            StateInTimeContainerInfo relatedContainer = containers.FirstOrDefault(x => container.ContainerGuid.Equals(x.ContainerGuid));
            // With a match, Except drops zero sessions on both sides and also collapses duplicate
            // sessions. With no match, the raw session list is returned, including the zero
            // session and any duplicates.
            return relatedContainer != null
                ? FindInsertedSessions(container, container.Sessions).Except(FindInsertedSessions(relatedContainer, relatedContainer.Sessions),
                    new StateInTimeSessionEqualityComparer())
                : container.Sessions;
        }
    }
}
