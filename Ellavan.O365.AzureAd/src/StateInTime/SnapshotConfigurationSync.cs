/*
 * Merges containers' snapshot sessions into a state-in-time configuration, changing its container
 * lists in place. For each container, a snapshot service from the creator rebuilds the container's
 * entry from its sessions. Without a service, the code only ensures an entry with that id exists.
 * The collection overload runs this for every container. It then drops the entries in both the
 * database and long-term lists whose id matches no configuration's
 * AuditSystemSettings.ContainerId. Per-container entries are keyed by the configuration's Id
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Utils;

namespace Ellavan.O365.AzureAd.StateInTime
{
	internal class SnapshotConfigurationSync
    {
        readonly StateInTimeStateConfiguration m_configuration;

        readonly Func<CommonContainerConfiguration, AuditDatabaseSnapshotService>
            m_databaseSnapshotsServiceCreator;

        public SnapshotConfigurationSync(
            StateInTimeStateConfiguration configuration,
            Func<CommonContainerConfiguration, AuditDatabaseSnapshotService> databaseSnapshotsServiceCreator)
        {
            m_configuration = configuration;
            m_databaseSnapshotsServiceCreator = databaseSnapshotsServiceCreator;
        }

        public void Synchronyze(CommonContainerConfiguration config)
        {
            Trace.TraceInformation(Ln.Wrap("SIT synchronization information: Started"));

            StateInTimeContainerInfo containerSitConfig = null;
            // A null service, or no creator at all, means the container is not an audit target.
            AuditDatabaseSnapshotService snapshotService = m_databaseSnapshotsServiceCreator?.Invoke(config);
            // When building fails, the error is logged and the old entry stays, because removal
            // happens only after the new entry is built.
            if (snapshotService != null)
                try
                {
                    containerSitConfig = CreateContainerSitConfiguration(snapshotService, config);

                    Trace.TraceInformation(Ln.Wrap("SIT synchronization information: container (updated)"), containerSitConfig);

                    // Removing every entry with this id before adding leaves exactly one entry for
                    // the container after a successful rebuild.
                    m_configuration.DatabaseContainers.RemoveAll(c => c.ContainerGuid == config.Id);
                    m_configuration.DatabaseContainers.Add(containerSitConfig);
                }
                catch (Exception ex)
                {
                    Trace.TraceError(Ln.Wrap("SIT synchronization error: error synchronizing container"), config.Id, ex);
                }
            else
            {
                //container is not an audit target container
                containerSitConfig = m_configuration.DatabaseContainers.FirstOrDefault(c => c.ContainerGuid == config.Id);
                // An existing entry is kept unchanged, sessions included. Only a missing container
                // gets a new entry with no sessions.
                if (containerSitConfig == null)
                    //sync container only if it is not stored in database container list
                    m_configuration.DatabaseContainers.Add(new StateInTimeContainerInfo
                    {
                        ContainerGuid = config.Id
                    });
            }
        }

        public void Synchronyze(IEnumerable<CommonContainerConfiguration> configurations)
        {
            Trace.TraceInformation(Ln.Wrap("SIT synchronization information: Started"));

            // A failure on one container is logged and the loop moves on, so the rest are still
            // synchronized and pruning still runs.
            foreach (CommonContainerConfiguration cc in configurations)
                try
                {
                    Synchronyze(cc);
                }
                catch (Exception ex)
                {
                    Trace.TraceError(Ln.Wrap("SIT synchronization error: error synchronizing container"), cc.AuditSystemSettings.ContainerName, ex);
                }

            try
            {
                // The configurations sequence is enumerated again for each stored entry, so it is
                // read once per entry in each list.
                m_configuration.DatabaseContainers.RemoveAll(
                    sitAuditedSystemConfig => !configurations.Any(ac => ac.AuditSystemSettings.ContainerId == sitAuditedSystemConfig.ContainerGuid));
                m_configuration.LongTermContainers.RemoveAll(
                    sitAuditedSystemConfig => !configurations.Any(ac => ac.AuditSystemSettings.ContainerId == sitAuditedSystemConfig.ContainerGuid));
            }
            catch(Exception ex)
            {
                Trace.TraceError(Ln.Wrap("SIT synchronization error: error deleting contoinners"), ex);
            }
            Trace.TraceInformation(Ln.Wrap("SIT synchronization information: Ended"));
        }

        StateInTimeContainerInfo CreateContainerSitConfiguration(
            AuditDatabaseSnapshotService databaseSnapshotsService, CommonContainerConfiguration item)
        {
            IEnumerable<DateTime> sessions = databaseSnapshotsService.ReadItemDatabaseSessions(item);
            // The zero-session id starts as Guid.Empty and stays so unless a matching zero session
            // is found below.
            StateInTimeContainerInfo sitAuditedSytemSitConfig = new StateInTimeContainerInfo
            {
                ContainerGuid = item.Id,
                ZeroSessionIdentificator = Guid.Empty
            };

            // Each session gets a fresh random Guid, so every rebuild gives the container's
            // sessions new identifiers.
            sitAuditedSytemSitConfig.Sessions.AddRange(sessions.Select(CreateSessionConfiguration));

            if (databaseSnapshotsService.ZeroSessionExists)
            {
                // Matching uses exact DateTime equality. If no session time equals the
                // zero-session time, the id stays Guid.Empty.
                var zeroSession = sitAuditedSytemSitConfig.Sessions.FirstOrDefault(session =>
                    session.SessionDateTime.Equals(databaseSnapshotsService.ZeroSessionDateTime));
                sitAuditedSytemSitConfig.ZeroSessionIdentificator = zeroSession?.Identificator ?? Guid.Empty;
            }
            return sitAuditedSytemSitConfig;
        }

        private StateInTimeSessionInfo CreateSessionConfiguration(DateTime session)
        {
            return new StateInTimeSessionInfo {Identificator = Guid.NewGuid(), SessionDateTime = session};
        }
    }
}
