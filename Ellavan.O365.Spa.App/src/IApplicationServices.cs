/*
 * Gathers access to the application's shared services behind one interface: lock policies,
 * configuration and audit creation policies, license managers, health and status providers, path
 * resolution, host configuration, and the data classification receiver manager. Most members only
 * return a service. The user agent processor and the receiver manager also have setters, so they
 * can be assigned after the rest are in place.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.Common.DataPathResolver;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.O365.Spa.DataClassification;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.ContextFactory;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Common.Sit.Config.Provider;
using Ellavan.Spa.Common.Sit.StatusStorage.StatusProvider;
using Ellavan.Spa.Common.UserAgent.Interfaces;

/// <summary>
///     Сервисы приложения.
/// </summary>
internal interface IApplicationServices
{
    /// <summary>
    /// One of two lock policies. GetSecondaryLockPolicy at the end returns the other.
    /// </summary>
    ILockPolicy GetLockPolicy();

    ICreationPolicy<IConfigurationRootNode> GetConfigurationRootPolicy();

    ICreationPolicy<IAuditArchiveRootNode> GetAuditArchivePolicy();

    IRootNode GetRootNode2();

    /// <summary>
    /// Returns factories rather than instances, so callers create a config server or subscription
    /// manager each time they invoke the delegate.
    /// </summary>
    Func<IConfigServer> GetConfigServerFactory();

    Func<IConfigSubscriptionsMgr> GetSubscriptionsManagerFactory();

    ManagedObject GetManagedObject();

    ILicenseManager GetLicenseManager();

    /// <summary>
    /// A second license manager alongside GetLicenseManager, returned as a separate instance of the
    /// same interface.
    /// </summary>
    ILicenseManager GetBackupLicenseManager();

    IHealthDataProvider GetHealthDataProvider();

    IDisposableContextFactory<IHealthDataProvider, HostItemKey> GetHealthContextFactory();

    IDataPathResolver GetDataPathResolver();

    IHostConfigurationManager<HostItemKey, InstanceConfiguration> GetHostConfigurationManager();

    IConfigurationNodesHolder GetConfigurationNodesHolder();

    IContextCreationPolicy<IManagedObjectConfiguration, IACNode, HostItemKey> GetContextCreationPolicy();

    IStatusProvider GetStatusProvider();

    IUserAgentProcessor<string> GetUserAgentProcessor();

    /// <summary>
    /// Paired with GetUserAgentProcessor; what the getter returns depends on what has been set
    /// here.
    /// </summary>
    void SetUserAgentProcessor(IUserAgentProcessor<string> userAgentProcessor);

    DcReceiverManager GetDcReceiverManager();

    /// <summary>
    /// Paired with GetDcReceiverManager in the same way as the user agent processor.
    /// </summary>
    void SetDcReceiverManager(DcReceiverManager dcReceiverManager);

    ILockPolicy GetSecondaryLockPolicy();
}
