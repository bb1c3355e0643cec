/*
 * Works out which database containers and sessions differ between a stored state configuration and
 * a command configuration. Command containers that the container comparer matches to no state
 * container feed the upload list. State containers that match no command container feed the delete
 * list. Each is reduced to the sessions its same-GUID counterpart lacks, minus the zero session.
 * Long-term containers are not compared. Results are appended to the two public lists, which
 * nothing here clears, so each IdentifyModifications call adds to earlier results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.Common.SitLib.Management.Configuration
{
    public class StateInTimeConfigurationComparer
    {
        private List<StateInTimeContainerInfo> _snapshotsForUpload = new List<StateInTimeContainerInfo>();
        private List<StateInTimeContainerInfo> _snapshotsForDelete = new List<StateInTimeContainerInfo>();

        public StateInTimeConfigurationComparer()
        {
        }

        public List<StateInTimeContainerInfo> SnapshotsForUpload
        {
            get
            {
                return _snapshotsForUpload;
            }
            private set
            {
                _snapshotsForUpload = value;
            }
        }

        public List<StateInTimeContainerInfo> SnapshotsForDelete
        {
            get
            {
                return _snapshotsForDelete;
            }
            private set
            {
                _snapshotsForDelete = value;
            }
        }

        public void IdentifyModifications(StateInTimeStateConfiguration sitState, StateInTimeCommandConfiguration sitCommand)
        {
            this.CompareDatabaseContainer(sitState, sitCommand);
        }
        
        private void CompareDatabaseContainer(StateInTimeStateConfiguration sitState, StateInTimeCommandConfiguration sitCommand)
        {
            // Except yields the distinct items of the first list that
            // StateInTimeContainerEqualityComparer matches to none in the second, so duplicates in
            // the source list are also dropped.
            var containersForUpload = sitCommand.DatabaseContainers.Except(sitState.DatabaseContainers, new StateInTimeContainerEqualityComparer()).ToList();
            var containersForDelete = sitState.DatabaseContainers.Except(sitCommand.DatabaseContainers, new StateInTimeContainerEqualityComparer()).ToList();

            foreach (StateInTimeContainerInfo containerInfo in containersForUpload)
            {
                // Example: take a command container with sessions A and B plus its zero session Z.
                // If a state container with the same GUID holds A, the result is B. If no state
                // container shares its GUID, both A and B are kept.
                var sessionsWithoutZero = this.GetSessionsDifference(containerInfo, sitState.DatabaseContainers).ToList();
                // A container whose only differing sessions are the zero session or sessions
                // already stored adds no entry.
                if (!sessionsWithoutZero.Any())
                {
                    continue;
                }

                // The result is a new container carrying only the GUID, the zero session id and
                // the differing sessions, so the input containers are not altered.
                var sitContainerForUpload = new StateInTimeContainerInfo
                {
                    ContainerGuid = containerInfo.ContainerGuid,
                    ZeroSessionIdentificator = containerInfo.ZeroSessionIdentificator
                };
                sitContainerForUpload.Sessions.AddRange(sessionsWithoutZero);
                SnapshotsForUpload.Add(sitContainerForUpload);
            }

            foreach (StateInTimeContainerInfo containerInfo in containersForDelete)
            {
                // Mirror of the upload step: the sessions of the stored container that its
                // same-GUID command container lacks, again without the zero session.
                var sessionsForDelete = this.GetSessionsDifference(containerInfo, sitCommand.DatabaseContainers).ToList();

                if (sessionsForDelete.Any())
                {
                    var sitContainerForDelete = new StateInTimeContainerInfo
                    {
                        ContainerGuid = containerInfo.ContainerGuid,
                        ZeroSessionIdentificator = containerInfo.ZeroSessionIdentificator
                    };
                    sitContainerForDelete.Sessions.AddRange(sessionsForDelete);
                    SnapshotsForDelete.Add(sitContainerForDelete);
                }
            }
        }

        private IEnumerable<StateInTimeSessionInfo> GetSessionsWithoutZero(StateInTimeContainerInfo container, IEnumerable<StateInTimeSessionInfo> sessions)
        {
            return sessions.Where(x => !x.Identificator.Equals(container.ZeroSessionIdentificator));
        }

        private IEnumerable<StateInTimeSessionInfo> GetSessionsDifference(StateInTimeContainerInfo container, IEnumerable<StateInTimeContainerInfo> stateConfigurations)
        {
            return this.GetSessionsWithoutZero(container, GetSessionsMissingInContainer(container, stateConfigurations));
        }

        private static IEnumerable<StateInTimeSessionInfo> GetSessionsMissingInContainer(StateInTimeContainerInfo container, IEnumerable<StateInTimeContainerInfo> stateConfigurations)
        {
            // If several containers share the GUID, only the first one is used.
            StateInTimeContainerInfo matchingContainer = stateConfigurations.FirstOrDefault(x => container.ContainerGuid.Equals(x.ContainerGuid));
            if (matchingContainer == null)
            {
                return container.Sessions;
            }

            // Sessions are matched with StateInTimeSessionEqualityComparer. The result is lazy and
            // is materialized by the ToList calls in CompareDatabaseContainer.
            return container.Sessions.Except(matchingContainer.Sessions, new StateInTimeSessionEqualityComparer());
        }
    }
}
