/*
 * Compares a recorded state-in-time configuration with a command configuration and collects the
 * differences in sessions for each container. Command containers with no equal container in the
 * state go to SnapshotsForUpload, holding the sessions the state lacks. State containers with no
 * equal container in the command go to SnapshotsForDelete, holding the sessions the command lacks.
 * In both lists the container's zero session is left out, and containers left with no sessions are
 * skipped.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.StorageAuditConfiguration;

namespace Ellavan.ADA.StorageAudit
{
    public class StateInTimeConfigurationComparer
    {
        /// <summary>
        /// Neither list is ever cleared, so repeated IdentifyModifications calls on one instance
        /// keep appending.
        /// </summary>
        private List<StateInTimeContainerInfo> mSnapshotsForUpload =
            new List<StateInTimeContainerInfo>();
        
        private List<StateInTimeContainerInfo> mSnapshotsForDelete =
            new List<StateInTimeContainerInfo>();

        public List<StateInTimeContainerInfo> SnapshotsForUpload
        {
            get { return mSnapshotsForUpload; }
            private set { mSnapshotsForUpload = value; }
        }

        public List<StateInTimeContainerInfo> SnapshotsForDelete
        {
            get { return mSnapshotsForDelete; }

            private set { mSnapshotsForDelete = value; }
        }

        public void IdentifyModifications(StateInTimeStateConfiguration sitState, StateInTimeCommandConfiguration sitCommand)
        {
            LoadSnapshotsDataToUpload(sitState, sitCommand);
        }

        private void LoadSnapshotsDataToUpload(StateInTimeStateConfiguration sitState,
            StateInTimeCommandConfiguration sitCommand)
        {
            // Set difference under StateInTimeContainerEqualityComparer. If that comparer treats
            // two containers with the same GUID as different, the container appears in both
            // results and is resolved by session differences below.
            var newContainerToUpload = sitCommand.DatabaseContainers.Except(sitState.DatabaseContainers, new StateInTimeContainerEqualityComparer()).ToList();
            var newContainerToDelete = sitState.DatabaseContainers.Except(sitCommand.DatabaseContainers, new StateInTimeContainerEqualityComparer()).ToList();

            foreach (var containerData in newContainerToUpload)
            {
                // Example: state G has sessions {Z, S1} and command G has {Z, S1, S2}, where Z is
                // the zero session; upload gets G with only S2.
                var newSnapshotSessions = LoadContainerNewSessions(containerData, sitState.DatabaseContainers).ToList();

                if (!newSnapshotSessions.Any())
                    continue;

                var snapshot = new StateInTimeContainerInfo()
                {
                    ContainerGuid = containerData.ContainerGuid, 
                    ZeroSessionIdentificator = containerData.ZeroSessionIdentificator
                };
                snapshot.Sessions.AddRange(newSnapshotSessions);
                SnapshotsForUpload.Add(snapshot);
            }

            foreach (var containerData in newContainerToDelete)
            {
                // Continuing that example, state G compared with command G leaves no sessions, so
                // nothing is queued for deletion.
                var newSnapshotSessions = LoadContainerNewSessions(containerData, sitCommand.DatabaseContainers).ToList();
                if (newSnapshotSessions.Any())
                {
                    var snapshot = new StateInTimeContainerInfo()
                    {
                        ContainerGuid = containerData.ContainerGuid,
                        ZeroSessionIdentificator = containerData.ZeroSessionIdentificator
                    };
                    snapshot.Sessions.AddRange(newSnapshotSessions);
                    SnapshotsForDelete.Add(snapshot);
                }
            }
        }

        private IEnumerable<StateInTimeSessionInfo> LoadTrackingSessionsData(StateInTimeContainerInfo containerData,
           IEnumerable<StateInTimeSessionInfo> sessions)
        {
            return sessions.Where(s =>
            {
                // The container's own zero session identifier is filtered out.
                var trackingDetailsSessionId = containerData.ZeroSessionIdentificator;
                return !s.Identificator.Equals(trackingDetailsSessionId);
            });
        }

        private IEnumerable<StateInTimeSessionInfo> LoadContainerNewSessions(StateInTimeContainerInfo container,
           IEnumerable<StateInTimeContainerInfo> containers)
        {
            var sessions = LoadCollectingSessionInfoData(container, containers);
            
            return LoadTrackingSessionsData(container, sessions);
        }

        private static IEnumerable<StateInTimeSessionInfo> LoadCollectingSessionInfoData(StateInTimeContainerInfo container,
            IEnumerable<StateInTimeContainerInfo> containers)
        {
            // Matches on ContainerGuid only, taking the first match.
            var foundContainer = containers.FirstOrDefault(c => container.ContainerGuid.Equals(c.ContainerGuid));

            // With no container of the same GUID on the other side, all sessions count as new.
            if (foundContainer == null)
                return container.Sessions;
            // Except also removes duplicate sessions, because it yields distinct elements under
            // the session comparer.
            return container.Sessions.Except(foundContainer.Sessions, new StateInTimeSessionEqualityComparer());
        }
    }
}
