/*
 * Prunes the certificates a CertKeeper holds, based on the key containers that configured items
 * still need. Cleanup runs DoCleanup under a process lock. DoCleanup then holds the host
 * configuration mutex while it reads the host instance configuration and the central container
 * configuration. It gathers the key container names of enabled, client-secret items that have no
 * custom certificate. That list is passed to the keeper, first for removing unused keys and then
 * for removing expired certificates.
 */
using System;
using System.Collections.Generic;

using Common.Logging;

using Ellavan.AuditCore;
using Ellavan.Common.CollectorStatistics;
using Ellavan.O365.Spa.Core;
using Ellavan.O365.Spa.Core.Common;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.O365.Spa.Core.Configurations.Interfaces;
using Ellavan.O365.Spa.Core.Services;
using Ellavan.O365.Spa.Sit.Collect.Configuration;
using Ellavan.O365.Spa.Sit.Config;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.CertUtils;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.Storage;
using Ellavan.Spa.Common.Sit.Config.Extractor;
using static Ellavan.Spa.Common.Utils;

namespace Ellavan.O365.Spa.Sit.Collect.Common
{
  public static class CertHelper
  {
    private static readonly string CertificateContainsSubString = string.Format("Ellavan.O365.{0}", ProductInfo.Get().AuditSystemId);

    /// <remarks>
    ///   Use MutexLockPolicy by default, because DefaultLockPolicy does not release atomic operation
    /// </remarks>
    private static readonly MutexLockPolicy LockPolicy =
      new MutexLockPolicy(default(string));

    private static readonly ILog Log = LogHelper.CollectLog;

    public static void Cleanup()
    {
      Utils.ExecuteWithLock(LockPolicy, DoCleanup);
    }

    private static void DoCleanup()
    {
      // The host configuration mutex is held for the whole cleanup and released when this block
      // ends. The configuration manager built on it is only used inside the block.
      using (var lockPolicy = new MutexLockPolicy(ServiceConfiguration.HostConfigMutexName))
      {
        var configManager = GetInstanceConfigurationManager(lockPolicy);

        var externalParametersExtractor = new ConfigurationExtractor(
          CommonConfigurationDefaults.Pattern,
          ContainerConfigurationDefaults.Pattern,
          ItemConfigurationDefaults.Pattern,
          new ConfigurationExtractorParameters(),
          null,
          -1);

        List<string> certificatesList = GetCertificatesListForUsingAfter(externalParametersExtractor, configManager);

        CertKeeper certKeeper = Ellavan.O365.Spa.Core.Common.CertHelper.CreateCertKeeper();

        // Runs before the expiry pass, and both passes take the same list of containers still
        // needed by configured items.
        ClearUnusedCertificates(certificatesList, certKeeper);

        RemoveExpiredCertificate(certificatesList, certKeeper);
      }
    }

    /// <summary>
    /// Builds a manager over the host configuration XML file while AutoLock holds the lock. If the
    /// file does not exist yet, Create is called before the manager is returned.
    /// </summary>
    private static HostConfigurationManager<HostItemKey, InstanceConfiguration> GetInstanceConfigurationManager(ILockPolicy lockPolicy)
    {
      using (var auto = new AutoLock(lockPolicy))
      {
        string configFilename = Ellavan.Spa.Common.Core.ProductConfigurationHelper.GetHostConfigurationFileName(Core.ProductInfo.Get());

        var storage = new ContextStorageDecorator<string, HostConfiguration<InstanceConfiguration>>(
          new XmlFileContextStorage<HostConfiguration<InstanceConfiguration>>(),
          configFilename);

        var instanceConfigurationManager = new HostConfigurationManager<HostItemKey, InstanceConfiguration>(lockPolicy, storage);

        if (!System.IO.File.Exists(configFilename))
        {
          instanceConfigurationManager.Create();
        }

        return instanceConfigurationManager;
      }
    }

    /// <summary>
    /// For each container name, this finds its certificates and removes the private key of any
    /// whose NotAfter is earlier than the local time captured once at the start.
    /// RemoveOddCertificates runs after each container. An empty list removes nothing and never
    /// calls RemoveOddCertificates.
    /// </summary>
    private static void RemoveExpiredCertificate(List<string> containersForCheckCertificateExpired,
      CertKeeper certKeeper)
    {
      string containerName = null;
      var thisDate = DateTime.Now;

      foreach (var containerForCheckExpired in containersForCheckCertificateExpired)
      {
        containerName = containerForCheckExpired;

        foreach (var certForCheck in certKeeper.FindCertificateByKeyContainer(containerName))
        {
          // The comparison is strict, so a certificate whose NotAfter equals the captured time is
          // kept.
          if (thisDate > certForCheck.Key.NotAfter)
          {
            Log.Info(string.Format("Removing expired certificate {0}", certForCheck.Key));
            certKeeper.RemovePrivateKeyByName(certForCheck.Value.ContainerName);
          }
        }

        certKeeper.RemoveOddCertificates();
      }
    }

    private static void ClearUnusedCertificates(List<string> certificatesContainersList, CertKeeper certKeeper)
    {
      certKeeper.RemovePrivateKeyByName(certificatesContainersList);
      certKeeper.RemoveOddCertificates();
    }

    /// <summary>
    /// Walks every container in the central configuration and collects the key container names of
    /// items that still rely on the shared certificate. An item is skipped if its container is
    /// disabled or not reporting, if it does not use client-secret mode, if the host configuration
    /// no longer has it, or if its tenant has a custom certificate. Names are appended without a
    /// duplicate check, so a tenant shared by several items adds its names more than once.
    /// </summary>
    private static List<string> GetCertificatesListForUsingAfter(IConfigurationExtractor externalSettingsExtractor,
      IHostConfigurationManager<HostItemKey, InstanceConfiguration> hostConfigManager)
    {
      var result = new List<string>();

      // The three nodes stay open for all container reading and are disposed in reverse order when
      // the block ends.
      using (RootNode rootNode = new RootNode(ConfigServerFactory.GetInstance()))
      using (IACNode configNode = rootNode.GetConfigurationNode())
      using (IACNode auditArchiveNode = rootNode.GetAuditArchiveNode())
      {
        var configurationRootNode = new ConfigurationRootNode2(configNode, false);
        var auditArchiveRootNode = new AuditArchiveRootNode2(auditArchiveNode, false);

        var commonConfiguration = externalSettingsExtractor.GetCommonConfiguration(configurationRootNode, auditArchiveRootNode);

        var containers = externalSettingsExtractor.GetContainerConfiguration(configurationRootNode);

        foreach (var container in containers.Values)
        {
          if (!container.IsContainerEnabled || !container.SitReportingEnabled)
          {
            Log.Info(string.Format("Container {0} is disabled, cert skipped", container.Name));

            continue;
          }

          foreach (var item in container.ItemConfigurationMap)
          {
            if ((CommonAppMode)item.Value.ConnectionSettings.AuthMode != CommonAppMode.ClientSecret)
            {
              Log.Info(string.Format("Item {0} does not use Common App, cert skiped", item.Key.ItemValue));
              continue;
            }

            // The host configuration supplies the tenant id. An item that is configured centrally
            // but missing here is treated as removed.
            var instanceConfiguration = hostConfigManager.TryGetItemByKey(item.Key);

            if (instanceConfiguration == null)
            {
              Log.Info(string.Format("Item {0} removed", item.Key.ItemValue));

              continue;
            }

            if (commonConfiguration.CustomCertificates.ContainsKey(instanceConfiguration.TenantId))
            {
              Log.Info("Using custom certificate for " + item.Key.ItemValue);
              continue;
            }

            result.AddRange(Ellavan.O365.Spa.Core.Common.CertHelper.BuildTenantList(instanceConfiguration.TenantId));
            Log.Info("Using shared certificate for " + instanceConfiguration.TenantId);
          }
        }
      }

      return result;
    }
  }
}
