using System.Collections.Generic;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

/// <summary>
/// The containers a risk counters run covers: GetLicensedContainersConfigurations gives the set to
/// collect, AddContainerConfiguration records a container once collected, ClearContainerConfigurations
/// ends the run (RiskInsightManager.PerformCollection, CollectForAllContainers).
/// </summary>
internal abstract class ContainerConfigurationSource
{
    public ICollection<CommonContainerConfiguration> GetLicensedContainersConfigurations()
    {
        return ExecuteInternal();
    }

    public abstract ICollection<CommonContainerConfiguration> ExecuteInternal();

    public abstract void AddContainerConfiguration(CommonContainerConfiguration containerConfiguration);

    public abstract void ClearContainerConfigurations();
}
