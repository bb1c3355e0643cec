// Part of Ellavan.UAVR.ServerLib, missing from the tree and written from its callers (175): the
// UAVR server's configuration as read from the configuration store (through 158
// ConfigurationHelper), and the tracker that rereads it and reports changes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Ellavan.UAVR.Common.EventLog;
using Ellavan.UAVR.ConfigServer;
using Ellavan.UAVR.ConfigurationModel;
using UAVR.Common;

namespace Ellavan.UAVR.ServerLib.Configuration
{
    /// <summary>The audit archive path is not configured (or not usable).</summary>
    public class ArchivePathArgumentException : ArgumentException
    {
        public ArchivePathArgumentException(string message) : base(message)
        {
        }
    }

    /// <summary>The settings every managed object shares: the archive and the session storage in it.</summary>
    public class RootConfiguration
    {
        public string ArchivePath { get; set; }

        /// <summary>The account the archive is reached as; null for the service's own.</summary>
        public NetworkCredential ArchiveAccount { get; set; }

        /// <summary>Where the sessions of all managed objects are stored.</summary>
        public string AbsoluteSessionStorage { get; set; }
    }

    /// <summary>One managed object (monitoring plan item) that the server collects sessions for.</summary>
    public class ManagedObjectDefinition
    {
        /// <summary>The managed object's guid (its node name in the store).</summary>
        public string Name { get; set; }

        public string DisplayName { get; set; }

        public global::Configuration.ServerConfiguration ServerConfiguration { get; set; }

        public IComputerSource2[] ComputerSources { get; set; }

        /// <summary>Where the object's sessions are stored (under the session storage).</summary>
        public string StoragePath { get; set; }

        /// <summary>The object's short-term data (upload positions).</summary>
        public string StsStoragePath { get; set; }

        public int VideoRetentionPeriodDays { get; set; }

        public RootConfiguration RootConfig { get; set; }
    }

    /// <summary>The configuration as a whole; Signature changes when anything the server acts on changes.</summary>
    public class UavrServerConfiguration
    {
        public UavrServerConfiguration(RootConfiguration root, IList<ManagedObjectDefinition> managedObjects)
        {
            Root = root;
            ManagedObjects = managedObjects;
        }

        public RootConfiguration Root { get; }

        public IList<ManagedObjectDefinition> ManagedObjects { get; }

        public string AbsoluteSessionStorage => Root.AbsoluteSessionStorage;

        public string[] ManagedObjectNames => ManagedObjects.Select(x => x.Name).ToArray();

        /// <summary>The managed object of that name (guid), ignoring case; null when there is none.</summary>
        public ManagedObjectDefinition Find(string name) =>
            ManagedObjects.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.InvariantCultureIgnoreCase));

        public string Signature
        {
            get
            {
                var text = new StringBuilder();
                text.AppendLine(string.Join("|", Root.ArchivePath, Root.ArchiveAccount?.UserName, Root.ArchiveAccount?.Password, Root.AbsoluteSessionStorage));
                foreach (var mo in ManagedObjects.OrderBy(x => x.Name, StringComparer.OrdinalIgnoreCase))
                {
                    var cfg = mo.ServerConfiguration;
                    text.AppendLine(string.Join("|", mo.Name, mo.DisplayName, mo.StoragePath, mo.VideoRetentionPeriodDays,
                        cfg.configurationEnabled, cfg.sessionReportInterval, cfg.videoRetentionEnabled, cfg.videoRetentionPeriodDays,
                        cfg.mailCfg?.IsEnabled, cfg.mailCfg?.ReportPeriod, cfg.mailCfg?.ReportStartTime, cfg.mailCfg?.AttachDetailsAsCSV,
                        cfg.mailCfg?.CompressAttachments, string.Join(",", cfg.mailCfg?.MailAddresses?.Select(x => x.Address + ":" + x.Checked) ?? new string[0]),
                        BitConverter.ToString(cfg.GetAgentConfiguration().Hash)));
                    foreach (var source in mo.ComputerSources)
                        text.AppendLine(string.Join("|", "  ", source.Id, source.Type, source.DiscoveryObject, source.Account?.AccountName, source.Account?.CleanPassword));
                }
                return text.ToString();
            }
        }
    }
}

namespace Ellavan.UAVR.ServerLib.Configuration.Loaders
{
    using Ellavan.UAVR.ServerLib.Configuration;

    public interface IConfigurationProvider<T>
    {
        T GetConfiguration();
    }

    /// <summary>
    /// Reads the UAVR server's configuration from the store: the audit archive (path, account), the
    /// session storage in it, and every managed object that has the UAVR collector.
    /// </summary>
    public class UavrConfigurationProvider : IConfigurationProvider<UavrServerConfiguration>
    {
        readonly ILogger logger;
        readonly ILogWriter logWriter;

        public UavrConfigurationProvider(ILogger logger, ILogWriter logWriter)
        {
            this.logger = logger;
            this.logWriter = logWriter;
        }

        public UavrServerConfiguration GetConfiguration()
        {
            var helper = new ConfigurationHelper(logger, logWriter);
            var root = new RootConfiguration();
            using (var archive = helper.GetAuditArchiveSettings())
            {
                if (string.IsNullOrEmpty(archive.ArchivePath))
                    throw new ArchivePathArgumentException("The audit archive path is not configured.");
                root.ArchivePath = archive.ArchivePath;
                if (archive.UseCustomAccount)
                    using (var credentials = helper.GetAuditArchiveCredentials())
                        root.ArchiveAccount = ToCredential(credentials.Account, credentials.Password);
            }

            var common = helper.GetUavrCommonConfigurationSettings();
            string subfolder = null;
            using (var commonNode = common.GetNode())
                if (commonNode.CheckAttribute(ConfigurationSettingsKeys.SubfolderName) != null)
                    subfolder = common.SessionStorageSubfolder;
            root.AbsoluteSessionStorage = Path.Combine(root.ArchivePath,
                string.IsNullOrEmpty(subfolder) ? ServerFileLocations.SessionStorageSubfolder : subfolder);

            var managedObjects = new List<ManagedObjectDefinition>();
            foreach (var moNode in helper.GetAllManagedObjectNodesWithUavr())
            {
                var guid = moNode.Name;
                var configuration = helper.GetConfigByManagedObjectGuid(guid);
                var definition = new ManagedObjectDefinition
                {
                    Name = guid,
                    DisplayName = configuration.DisplayName,
                    VideoRetentionPeriodDays = configuration.VideoRetentionPeriodDays,
                    StoragePath = Path.Combine(root.AbsoluteSessionStorage, guid),
                    StsStoragePath = FileLocations.GetShortTermStorage(guid),
                    RootConfig = root
                };
                definition.ServerConfiguration = helper.GetServerConfiguration(configuration, moNode);
                definition.ComputerSources = helper.GetComputers(moNode).ToArray();
                managedObjects.Add(definition);
            }

            return new UavrServerConfiguration(root, managedObjects);
        }

        /// <summary>"domain\user" (or "user") and its password.</summary>
        static NetworkCredential ToCredential(string account, string password)
        {
            var parts = (account ?? string.Empty).Split('\\');
            return parts.Length > 1 ? new NetworkCredential(parts[1], password, parts[0]) : new NetworkCredential(account, password);
        }
    }
}

namespace Ellavan.UAVR.ServerLib.Configuration.Tracker
{
    using Ellavan.UAVR.ServerLib.Configuration;
    using Ellavan.UAVR.ServerLib.Configuration.Loaders;

    /// <summary>
    /// Reads the configuration at Start and then every check interval; Changed is raised with the
    /// configuration read the first time and whenever its Signature differs from the last one.
    /// </summary>
    public class ConfigurationTracker<T> where T : UavrServerConfiguration
    {
        readonly ILogger logger;
        readonly ILogWriter logWriter;
        readonly IConfigurationProvider<T> provider;
        readonly TimeSpan checkInterval;
        readonly object syncRoot = new object();
        string lastSignature;
        Timer timer;

        public ConfigurationTracker(ILogger logger, ILogWriter logWriter, IConfigurationProvider<T> provider, TimeSpan checkInterval)
        {
            this.logger = logger;
            this.logWriter = logWriter;
            this.provider = provider;
            this.checkInterval = checkInterval;
        }

        public event Action<T> Changed;

        public T Current { get; private set; }

        /// <summary>Reads the configuration (a failure is thrown) and starts the periodic check.</summary>
        public void Start()
        {
            Read();
            lock (syncRoot)
                if (timer == null)
                    timer = new Timer(_ => TryReadConfiguration(), null, checkInterval, checkInterval);
        }

        public void Stop()
        {
            lock (syncRoot)
            {
                timer?.Dispose();
                timer = null;
            }
        }

        /// <summary>Reads the configuration now; a failure is logged and written to the event log, and false returned.</summary>
        public bool TryReadConfiguration()
        {
            try
            {
                Read();
                return true;
            }
            catch (Exception e)
            {
                logger.Error("Unable to read the configuration", e);
                if (!(e is ArchivePathArgumentException))
                    logWriter.AppendRecord(EventsHelper.GetCommonWarningWithoutMoEvent("Unable to read the configuration: " + e.Message));
                return false;
            }
        }

        void Read()
        {
            var configuration = provider.GetConfiguration();
            var signature = configuration.Signature;
            lock (syncRoot)
            {
                if (signature == lastSignature)
                    return;
                lastSignature = signature;
                Current = configuration;
            }

            logger.Info("Configuration read: {0} managed object(s)", configuration.ManagedObjects.Count);
            Changed?.Invoke(configuration);
        }
    }
}
