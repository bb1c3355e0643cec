/*
 * Keeps a shared state-in-time configuration in step with each container by rebuilding its session
 * lists from long-term storage snapshots and from the item database. The single-container overload
 * replaces that container's entries in both lists. It then removes from the long-term entry every
 * session whose time also appears in the database entry, except the database's zero session. The
 * batch overload runs this per container, reports per-container failures, stops on cancellation,
 * and then prunes entries for containers not passed in. Session identifiers are new GUIDs on every
 * read, so sessions from the two sources are matched by time only.
 */
using Ellavan.Common.SitLib.Management.Configuration;
using Ellavan.Common.SitLib.Management.Database;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.SitLib.Management.Utils;

namespace Ellavan.Common.SitLib.Management.Snapshot
{
    public class StateInTimeConfigurationSynchronizer
    {
        private readonly StateInTimeStateConfiguration _configuration; 
        private readonly IStorageSnapshotHandler _snapshotHandler;
        /// <summary>
        /// Factory that yields a database handler for a container; a null result skips the database
        /// read and keeps whatever database entry already exists.
        /// </summary>
        private readonly Func<CommonContainerConfiguration ,AuditDatabaseSnapshotHandler> _databaseSnapshotHandler;

        public StateInTimeConfigurationSynchronizer(StateInTimeStateConfiguration configuration, IStorageSnapshotHandler ltaSnapshotReader, Func<CommonContainerConfiguration ,AuditDatabaseSnapshotHandler> databaseSnapshotHandler)
        {
            _configuration = configuration;
            _databaseSnapshotHandler = databaseSnapshotHandler;
            _snapshotHandler = ltaSnapshotReader;
        }

        public void Synchronyze(CommonContainerConfiguration configuration)
        {
            Trace.TraceInformation("StateInTimeConfigurationSynchronizer.Synchronyze. ContainerId:" + configuration.Name);
            StateInTimeContainerInfo ltaContainerInfo = null;
            StateInTimeContainerInfo itemContainerInfo = null;
            try
            {
                ltaContainerInfo = ReadLTAContainer(_snapshotHandler, configuration);
                Trace.TraceInformation("LTA ContainerInfo: {0}", ltaContainerInfo);

                // The read above finishes before the old entry is removed, so a failed read leaves
                // the previous entry in place; remove-then-add keeps one long-term entry per
                // container id.
                _configuration.LongTermContainers.RemoveAll(x => x.ContainerGuid == configuration.Id);
                _configuration.LongTermContainers.Add(ltaContainerInfo);
            }
            catch (Exception ex)
            {
                Trace.TraceError("Failed read container data from LTA, containerId = {0}, {1}", configuration.Id, ex);
                // Rethrown so the batch overload can log the failure and raise a health event for
                // this container.
                throw;
            }

            var databaseSnapshotHandler = _databaseSnapshotHandler(configuration);
            if (databaseSnapshotHandler != null)
            {
                try
                {
                    itemContainerInfo = ReadItemDBContainer(databaseSnapshotHandler, configuration);
                    Trace.TraceInformation("Item ContainerInfo: {0}", itemContainerInfo);

                    _configuration.DatabaseContainers.RemoveAll(x => x.ContainerGuid == configuration.Id);
                    _configuration.DatabaseContainers.Add(itemContainerInfo);
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Failed read container data from DB, containerId = {0}, {1}", configuration.Id, ex);
                    throw;
                }
            }
            else
            {
                // Without a handler, an existing database entry is reused for the time matching
                // below. If there is none, a blank entry is added, but itemContainerInfo stays
                // null, so the method returns early.
                itemContainerInfo = _configuration.DatabaseContainers.FirstOrDefault(x => x.ContainerGuid == configuration.Id);
                if (itemContainerInfo is null)
                {
                    _configuration.DatabaseContainers.Add(new StateInTimeContainerInfo { ContainerGuid = configuration.Id});
                }
            }


            // itemContainerInfo is null only in the no-handler, no-prior-entry case above.
            if (ltaContainerInfo == null || itemContainerInfo == null)
            {
                return;
            }

            foreach (var session in itemContainerInfo.Sessions)
            {
                // The zero session is skipped so its long-term counterpart survives. For example,
                // with database sessions at 10:00 (zero) and 11:00 and long-term sessions at
                // 10:00, 11:00 and 12:00, the long-term entry keeps 10:00 and 12:00.
                if (session.Identificator == itemContainerInfo.ZeroSessionIdentificator)
                {
                    continue;
                }
                // ltaContainerInfo is the same object added to LongTermContainers above, so this
                // removal changes the stored configuration directly.
                ltaContainerInfo.Sessions.RemoveAll(x => x.SessionDateTime == session.SessionDateTime);
            }
        }

        public void Synchronyze(IEnumerable<CommonContainerConfiguration> containers)
        {
            Trace.TraceInformation("StateInTimeConfigurationSynchronizer.Synchronyze(configurations)");

            foreach (var configuration in containers)
            {
                try
                {
                    Synchronyze(configuration);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation ends the whole batch, and the pruning step below is skipped.
                    return;
                }
                catch (Exception ex)
                {
                    Trace.TraceError("StateInTimeConfigurationSynchronizer.Synchronyze failed for Container {0}: {1}", configuration.Name, ex);
                    // Other failures are logged and reported, and the loop moves on to the next
                    // container.
                    HealthLogTracer.RaiseEventLogged(configuration.Id, configuration.Name, HealthLogTracer.ErrorCode.FAILED_TO_SYNCRONIZE_SESSIONS_STATE, new[] { ex.Message });
                }
            }

            // Clear deleted/moved containers info
            try
            {
                // An entry is kept only if its ContainerGuid equals some passed container's
                // AuditSystemSettings.ContainerId.
                _configuration.DatabaseContainers.RemoveAll(x => !containers.Any(y => y.AuditSystemSettings.ContainerId == x.ContainerGuid));
                _configuration.LongTermContainers.RemoveAll(x => !containers.Any(y => y.AuditSystemSettings.ContainerId == x.ContainerGuid));
            }
            catch (Exception ex)
            {
                // A pruning failure is only logged, and the lists keep whatever state they had.
                Trace.TraceError("StateInTimeConfigurationSynchronizer.Synchronyze(configurations) {0}", ex);
            }

            Trace.TraceInformation("StateInTimeConfigurationSynchronizer.Synchronyze(configurations) ended");
        }

        #region private members

        private StateInTimeContainerInfo ReadLTAContainer(IStorageSnapshotHandler storageSnapshotHandler, CommonContainerConfiguration containerConfiguration)
        {
            var snapshots = storageSnapshotHandler.ReadLTASnapshots(containerConfiguration);

            var containerInfo = new StateInTimeContainerInfo { ContainerGuid = containerConfiguration.Id };

            // One session is created per distinct snapshot time; for example, three snapshots
            // taken at two times yield two sessions.
            containerInfo.Sessions.AddRange(snapshots.GroupBy(x => x.TimeOfSnapshot).Select(x => ReadSession(x.Key)));

            return containerInfo;
        }

        private StateInTimeContainerInfo ReadItemDBContainer(AuditDatabaseSnapshotHandler databaseSnapHelper, CommonContainerConfiguration containerConfiguration)
        {
            var itemSessions = databaseSnapHelper.ReadItemDatabaseSessions(containerConfiguration);
            // The zero-session id defaults to Guid.Empty, which matches no generated session id.
            var containerInfo = new StateInTimeContainerInfo { ContainerGuid = containerConfiguration.Id, ZeroSessionIdentificator = Guid.Empty };

            containerInfo.Sessions.AddRange(itemSessions.Select(ReadSession));

            if (databaseSnapHelper.ZeroSessionExists)
            {
                // The zero session is found by exact time equality; if no session has that time,
                // the id stays Guid.Empty.
                var zeroSessionCandidate = containerInfo.Sessions.FirstOrDefault(x => x.SessionDateTime.Equals(databaseSnapHelper.ZeroSessionDateTime));
                containerInfo.ZeroSessionIdentificator = zeroSessionCandidate?.Identificator ?? Guid.Empty;
            }

            return containerInfo;
        }

        /// <summary>
        /// A fresh GUID is made on each call, so identifiers do not persist between
        /// synchronizations.
        /// </summary>
        private StateInTimeSessionInfo ReadSession(DateTime dateTime)
        {
            var sessionInfo = new StateInTimeSessionInfo
            {
                Identificator = Guid.NewGuid(),
                SessionDateTime = dateTime
            };

            return sessionInfo;
        }
        #endregion
    }
}
