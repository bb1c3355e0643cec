/*
 * Collects the current statuses of the configured dependent components and merges them into one
 * status through the converter. The merged status and the per-scope statuses it returns go to the
 * reporter. All four collaborators are supplied to the constructor, and UpdateStatus is the only
 * method that uses them.
 */
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.ComponentStatus;
using System;
using System.Collections.Generic;
using System.Text;

internal sealed class DependentStatusUpdater : IComponentStatusUpdater
{
    private SubsystemStatusConfiguration _configuration;
    private IComponentStatusConverter _converter;
    private IComponentStatusReader _reader;
    private CollectionStatusReporter _reporter;

    internal DependentStatusUpdater(SubsystemStatusConfiguration configuration, IComponentStatusConverter converter, IComponentStatusReader reader, CollectionStatusReporter reporter)
    {
        _configuration = configuration;
        _converter = converter;
        _reader = reader;
        _reporter = reporter;
    }

    public void UpdateStatus()
    {
        List<ContainerComponentStatus> list = new List<ContainerComponentStatus>();
        foreach (ComponentConfiguration componentConfiguration in _configuration.DependentComponents)
        {
            ContainerComponentStatus status = _reader.GetStatus(componentConfiguration.ComponentId);
            if (status == null)
            {
                continue;
            }
            // Only statuses that carry data are kept: a missing status is skipped above, and a
            // status with neither a container status nor any scope statuses is dropped here.
            if (status.ContainerStatus != null || CollectionHelpers.HasItems<ItemStatus>(status.ScopeStatuses))
            {
                list.Add(status);
            }
        }
        // If no component gave usable data, the converter and reporter are not called at all for
        // this update.
        if (CollectionHelpers.HasItems<ContainerComponentStatus>(list))
        {
            CommonStatus status2 = _converter.Convert(list, _configuration, out var scopeStatuses);
            _reporter.ReportStatus(status2, scopeStatuses);
        }
    }
}
