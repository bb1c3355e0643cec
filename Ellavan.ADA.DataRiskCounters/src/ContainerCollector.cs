/*
 * Loads the container configurations for one container ID once, in the constructor, and keeps them
 * in a private list. Each ExecuteInternal call builds a new list from that cached set, keeping
 * only containers whose audit system, reporting and state-in-time settings are all enabled. It
 * traces the container name and a reason for every container it drops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.AuditCoreHelpers.ConfigurationDataModelHelpers;
using System.Diagnostics;

internal sealed class ContainerCollector : ContainerConfigurationSource
{
    private Guid m_ContainerID;
    private bool m_IsReady;
    private readonly List<CommonContainerConfiguration> m_Containers = new List<CommonContainerConfiguration>();

    public ContainerCollector(Guid containerID)
    {
        m_ContainerID = containerID;
        LoadContainers();
    }

    private void LoadContainers()
    {
        // Runs once, from the constructor, so ExecuteInternal filters only what the helper
        // returned at construction time.
        m_Containers.AddRange(CommonContainerConfigurationHelper.LoadContainers(m_ContainerID));
    }

    public bool IsReady()
    {
        return m_IsReady;
    }

    private void SetIsReady(bool isReady)
    {
        m_IsReady = isReady;
    }

    public override ICollection<CommonContainerConfiguration> ExecuteInternal()
    {
        CommonContainerConfiguration containerConfiguration;
        // A fresh list is returned on every call, so callers never see or change m_Containers
        // itself.
        var containers = new List<CommonContainerConfiguration>();

        foreach (var commonContainerConfiguration in m_Containers)
        {
            containerConfiguration = commonContainerConfiguration;
            // The audit system check comes first, so a container with both audit and reporting
            // disabled logs only this first message.
            if (!containerConfiguration.AuditSystemSettings.Enabled)
            {
                Trace.TraceInformation(
                    "Container: {0} is excluded from data risk report generation - audit system settings are disabled for container.",
                    containerConfiguration.AuditSystemSettings.ContainerName);
                continue;
            }
            // Disabling either reporting or state-in-time settings is enough to exclude the
            // container, and both cases share one message.
            if (!containerConfiguration.ReportingSettings.Enabled ||
                !containerConfiguration.AuditSystemSettings.StateInTimeSettings.Enabled)
            {
                Trace.TraceInformation(
                    "Container: {0} is excluded from data risk report generation as it is disabled in reporting settings or state in time settings.",
                    containerConfiguration.AuditSystemSettings.ContainerName);
                continue;
            }

            containers.Add(containerConfiguration);
        }

        return containers;
    }

    public override void AddContainerConfiguration(CommonContainerConfiguration containerConfiguration)
    {
    }

    public override void ClearContainerConfigurations()
    {
    }
}
