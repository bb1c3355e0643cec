/*
 * Supplies the container configurations this collector should process and keeps a persisted record
 * of each container's latest state-in-time session. The constructor loads everything once: the
 * containers whose scope settings include one of a fixed set of types, the collector's state from
 * the config server, and the session store file under the repository path. ExecuteInternal returns
 * the enabled containers that have a new or changed session. AddContainerConfiguration records a
 * container's current session and then saves. ClearContainerConfigurations drops records for
 * containers that are no longer loaded and saves only if something was removed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.DataRiskCounters;
using Ellavan.ADA.StorageAuditConfiguration;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.AuditCoreHelpers.ConfigurationDataModelHelpers;
using System.Diagnostics;

internal sealed class ContainerSettingsManager : ContainerConfigurationSource
{
    private readonly List<CommonContainerConfiguration> _accumulatedContainers = new List<CommonContainerConfiguration>();
    private readonly Guid _collectorId;
    private StateInTimeStateConfiguration _collectorState;
    private StateInTimeSessionConfiguration _persisitentSessionsConfiguration;
    private readonly string _repositoryPath;
    private SessionConfigStore _sessionManager;

    public ContainerSettingsManager(Guid collectorId, string repositoryPath)
    {
        _collectorId = collectorId;
        _repositoryPath = repositoryPath;
        LoadAccumulatedContainers();
    }

    /// <summary>
    /// These setting types, compared ignoring case, mark a container as handled here. The strings
    /// are read from the resource table.
    /// </summary>
    private static readonly HashSet<string> AllowedSensitiveSettingsTypes =
        new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ResourceStrings.GetString(761927358),
            ResourceStrings.GetString(761927247),
            ResourceStrings.GetString(761927262),
            ResourceStrings.GetString(761927289),
            ResourceStrings.GetString(761927187),
            ResourceStrings.GetString(761927210)
        };

    /// <summary>
    /// Returns true at the first scope setting whose type is in the allowed set; a container with
    /// no scope settings gives false.
    /// </summary>
    private static bool IsSensitiveDataRiskCountersEnabled(CommonContainerConfiguration container)
    {
        foreach (var settings in container.ScopeCommonSettings)
        {
            if (!AllowedSensitiveSettingsTypes.Contains(settings.Type))
                continue;
            return true;
        }
        return false;
    }

    private void LoadAccumulatedContainers()
    {
        // Because filtering happens at load time, containers without an allowed setting type are
        // never returned, and ClearContainerConfigurations removes any persisted session records
        // they have.
        _accumulatedContainers.AddRange(
            CommonContainerConfigurationHelper.LoadContainers(_collectorId)
                .Where(container => IsSensitiveDataRiskCountersEnabled(container)));
        var collectorStateConfigurator =
            new StateInTimeConfigurator(_collectorId.ToString(), ConfigServerFactory.GetInstance());
        _collectorState = collectorStateConfigurator.ReadState();
        var repositoryCollectorPath =
            RepositoryHelper.ConstructStaPath(_repositoryPath);
        // The session record file sits in the path built by ConstructStaPath from the repository
        // path, under a fixed file name.
        repositoryCollectorPath = Path.Combine(repositoryCollectorPath, "StateInTimeSessions.xml");
        _sessionManager = new SessionConfigStore(repositoryCollectorPath);
        _persisitentSessionsConfiguration = _sessionManager.Load();
    }

    public override ICollection<CommonContainerConfiguration> ExecuteInternal()
    {
        // The merged result holds only containers whose current session is new or differs from the
        // persisted one, so a container with an unchanged session is dropped by the check below.
        var sessions = StateInTimeHelpers.MergeSessionConfiguration(_persisitentSessionsConfiguration, _collectorState);

        var toReturn = new List<CommonContainerConfiguration>();

        foreach (var containerConfiguration in _accumulatedContainers)
        {
            if (!containerConfiguration.AuditSystemSettings.Enabled)
            {
                Trace.TraceInformation(
                    "DataRiskCounters.Execute: '{0}' filtered out because auditSystemSettings.enabled==false",
                    containerConfiguration.AuditSystemSettings.ContainerName);
                continue;
            }

            if (!containerConfiguration.ReportingSettings.Enabled ||
                !containerConfiguration.AuditSystemSettings.StateInTimeSettings.Enabled)
            {
                Trace.TraceInformation(
                    "DataRiskCounters.Execute: '{0}' filtered out because reportingSettings.enabled==false or stateInTimeSettings.enabled==false",
                    containerConfiguration.AuditSystemSettings.ContainerName);
                continue;
            }

            // A container without a new session entry is skipped silently, unlike the disabled
            // cases above, which are traced.
            if (sessions.Configuration.FirstOrDefault(conf => conf.ContainerId == containerConfiguration.Id) ==
                null)
                continue;

            toReturn.Add(containerConfiguration);
        }

        return toReturn;
    }

    public override void ClearContainerConfigurations()
    {
        var changed = false;

        // The loop walks backwards so that RemoveAt does not shift the indexes still to be
        // visited.
        for (var i = _persisitentSessionsConfiguration.Configuration.Count - 1; i >= 0; --i)
        {
            // container for which configuration was persisted before no longer exists!
            if (_accumulatedContainers.FirstOrDefault(container =>
                    container.Id == _persisitentSessionsConfiguration.Configuration[i].ContainerId) == null)
            {
                _persisitentSessionsConfiguration.Configuration.RemoveAt(i);
                changed = true;
            }
        }

        // If nothing was removed, the stored file already matches and no write is made.
        if (!changed)
            return;

        // A failed save is only traced as a warning, and the in-memory removals stay in place.
        try
        {
            Trace.TraceInformation("DataRiskCounters.AfterExecuted: persisting session configuration...");

            _sessionManager.Save(_persisitentSessionsConfiguration);
        }
        catch (Exception ex)
        {
            Trace.TraceWarning(
                "DataRiskCounters.AfterExecutedInternal: failed to persist snapshot configuration. Exception: {0}",
                ex);
        }
    }

    public override void AddContainerConfiguration(CommonContainerConfiguration container)
    {
        // A container that is absent from the collector state, or that has an empty zero-session
        // identifier, leaves the records unchanged, but the store is still saved at the end.
        var stateContainer =
            _collectorState.DatabaseContainers.FirstOrDefault(
                con => con.ContainerGuid == container.Id);
        if (stateContainer != null)
        {
            if (stateContainer.ZeroSessionIdentificator != Guid.Empty)
            {
                var containerConfiguration =
                    _persisitentSessionsConfiguration.Configuration.FirstOrDefault(conf =>
                        conf.ContainerId == container.Id);
                // The record is created the first time a container is seen here.
                if (containerConfiguration == null)
                {
                    containerConfiguration =
                        new StateInTimeContainerConfiguration { ContainerId = stateContainer.ContainerGuid };
                    _persisitentSessionsConfiguration.Configuration.Add(containerConfiguration);
                }

                containerConfiguration.Session.SessionId = stateContainer.ZeroSessionIdentificator;
                // This requires the state to list a session whose identifier equals the
                // zero-session identifier, because its date is read from that match.
                containerConfiguration.Session.SessionTime = stateContainer.Sessions
                    .FirstOrDefault(sess => sess.Identificator == stateContainer.ZeroSessionIdentificator)
                    .SessionDateTime;
            }
        }

        // The store is saved on every call, even when nothing changed, and a save failure here
        // propagates to the caller, unlike in ClearContainerConfigurations.
        _sessionManager.Save(_persisitentSessionsConfiguration);
    }
}
