// Part of EllaVan.ChangeReporterConfigurator, missing from the tree and written from its callers (031).
using Ellavan.AuditCore;

namespace EllaVan.ChangeReporterConfigurator
{
    public interface IConfigStoreService
    {
        LicensesService GetLicensesService();
        ContainerService GetContainerService();
    }

    /// <summary>
    /// The configuration store of this machine (Ellavan.AuditCore), seen through the services that
    /// read its licence counters, licence usage and containers.
    /// </summary>
    public sealed class ConfigStoreServiceFacade : IConfigStoreService
    {
        private readonly IConfigServer configServer;

        public ConfigStoreServiceFacade()
        {
            configServer = ConfigServerFactory.GetInstance();
        }

        public LicensesService GetLicensesService() => new LicensesService(configServer);

        public ContainerService GetContainerService() => new ContainerService(configServer);
    }
}
