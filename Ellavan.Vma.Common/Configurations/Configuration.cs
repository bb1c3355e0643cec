// Part of Ellavan.Vma.Common, missing from the tree and written from its callers (176, 177): the
// VMA configuration as the configuration store holds it, and the local data folders.
//   \Vma\Settings                         UsageStatisticsEnabled (bool)
//   \Vma\Installations\<installation id>  ManagedObjectName
//       ScopeItems\<item path>            Name
//       StateInTime                       Enabled (bool)
//       Notification\Recipients\<address> Enabled (bool)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellavan.AuditCore;

namespace Ellavan.Vma.Common.Configurations
{
    public static class CollectorConfigStorePaths
    {
        /// <summary>
        /// The id under which the licence of VMA auditing is stored; the product's own value is not
        /// in the tree, so this one names it here.
        /// </summary>
        public static readonly Guid CollectorId = new Guid("6a0b3b8e-5d0e-4c1e-9a55-1f4c1d6e0a77");

        /// <summary>
        /// The product code under which VMA's state-in-time sessions are stored in the reporting
        /// database (163); the product's own number is not in the tree, so this one names it here.
        /// </summary>
        public const int CollectorProductCode = 40;

        public const string ConfigurationRoot = @"\Vma";
        public const string SettingsPath = ConfigurationRoot + @"\Settings";
        public const string InstallationsPath = ConfigurationRoot + @"\Installations";
        public const string StatusesPath = ConfigurationRoot + @"\Statuses";
        public const string HealthLogRoot = ConfigurationRoot + @"\HealthLog";

        public const string UsageStatisticsEnabledAttribute = "UsageStatisticsEnabled";
        public const string ManagedObjectNameAttribute = "ManagedObjectName";
        public const string ScopeItemsNode = "ScopeItems";
        public const string NameAttribute = "Name";
        public const string StateInTimeNode = "StateInTime";
        public const string EnabledAttribute = "Enabled";
        public const string NotificationNode = "Notification";
        public const string RecipientsNode = "Recipients";

        public static string InstallationPath(string productInstallationId) => InstallationsPath + @"\" + productInstallationId;

        public static string HealthLogPath(bool isCollector, string managedObjectName) =>
            HealthLogRoot + @"\" + (isCollector ? "Collector" : "Host") + @"\" + (string.IsNullOrEmpty(managedObjectName) ? "Common" : managedObjectName);

        /// <summary>The VMA folder under the short-term data path.</summary>
        public static string GetCollectorOwnPath(string shortTermPath) => Path.Combine(shortTermPath, "VMA");

        /// <summary>The state-in-time folder beside it.</summary>
        public static string GetCollectorSitPath(string shortTermPath) => Path.Combine(GetCollectorOwnPath(shortTermPath), "Sit");
    }

    public sealed class StateInTimeConfiguration
    {
        public bool Enabled { get; set; }
    }

    public sealed class NotificationConfiguration
    {
        /// <summary>Address → enabled.</summary>
        public IDictionary<string, bool> EmailRecipients { get; set; } = new Dictionary<string, bool>();
    }

    public sealed class HostInfo
    {
        public string ProductInstallationId { get; set; }
        public string ManagedObjectName { get; set; }
        /// <summary>The installation's folder under the store path: its result files and item buffers.</summary>
        public string SavePath { get; set; }
        /// <summary>Scope item path → name.</summary>
        public IDictionary<string, string> ScopeItemsNames { get; set; } = new Dictionary<string, string>();
        public StateInTimeConfiguration StateInTimeConfiguration { get; set; } = new StateInTimeConfiguration();
        public NotificationConfiguration NotificationConfiguration { get; set; } = new NotificationConfiguration();
    }

    public partial class ConfigurationManager : IDisposable, IConfigurationManager
    {
        private readonly IConfigServer _configServer;
        private readonly string _storePath;

        public ConfigurationManager(IConfigServer configServer, string storePath)
        {
            _configServer = configServer ?? throw new ArgumentNullException(nameof(configServer));
            _storePath = storePath;
        }

        public bool IsUsageStatisticsEnabled()
        {
            using (var settings = _configServer.RetrieveByPathIfExists(CollectorConfigStorePaths.SettingsPath))
                return settings != null && settings.GetAttributeBool(CollectorConfigStorePaths.UsageStatisticsEnabledAttribute, false);
        }

        /// <summary>The installation's configuration; the store throws when it holds none.</summary>
        public HostInfo GetConfiguration(string productInstallationId)
        {
            using (var node = _configServer.RetrieveByPath(CollectorConfigStorePaths.InstallationPath(productInstallationId)))
            {
                var info = new HostInfo
                {
                    ProductInstallationId = productInstallationId,
                    ManagedObjectName = node.GetAttributeString(CollectorConfigStorePaths.ManagedObjectNameAttribute, productInstallationId),
                    SavePath = Path.Combine(_storePath, productInstallationId),
                };

                var items = node.CheckChildByName(CollectorConfigStorePaths.ScopeItemsNode);
                if (items != null)
                    info.ScopeItemsNames = items.ChildrenDict.ToDictionary(p => p.Key, p => p.Value.GetAttributeString(CollectorConfigStorePaths.NameAttribute, p.Key));

                info.StateInTimeConfiguration.Enabled = node.CheckChildByName(CollectorConfigStorePaths.StateInTimeNode)
                    ?.GetAttributeBool(CollectorConfigStorePaths.EnabledAttribute, false) ?? false;

                var recipients = node.CheckChildByName(CollectorConfigStorePaths.NotificationNode)?.CheckChildByName(CollectorConfigStorePaths.RecipientsNode);
                if (recipients != null)
                    info.NotificationConfiguration.EmailRecipients = recipients.ChildrenDict.ToDictionary(p => p.Key, p => p.Value.GetAttributeBool(CollectorConfigStorePaths.EnabledAttribute, true));

                return info;
            }
        }

        public void Dispose()
        {
        }
    }

    public static class ConfigurationHelper
    {
        /// <summary>Results of runs kept for the initial e-mail, one number a line.</summary>
        public const string InitialMessageFileName = "InitialMessage.txt";
        /// <summary>How many runs in a row kept the e-mail buffers.</summary>
        public const string InitialMessageFailureCountFileName = "InitialMessageFailureCount.txt";
    }
}
