// Part of SCMLib, missing from the tree and written from its caller (168 AuditHostService): the
// host's workers, with the members the host calls.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Ellavan.AuditCore;
using Ellavan.Common.UsageStatistics;
using SCMLib.ConfigurationManagement;
using SCMLib.HostImpl.AuditArchive;
using SCMLib.LogManagement;
using SCMLib.RiskAssessment;
using SCMLib.ServerAnalysis;
using SCMLib.StateInTime.Library.Common.ConfigurationProvider;
using SCMLib.StateInTime.Library.EllavanLogging;
using SCMLib.StateInTime.Library.SnapshotSync;
using SCMLib.StateInTime.StorageManager;
using SCMLib.UsageStatistics;

namespace SCMLib.HostImpl
{
    public sealed class HostServices
    {
        public static HostServices Instance { get; } = new HostServices();

        public AgentPlanManager AgentPlanManager { get; set; }

        /// <summary>The temporary folder under a data folder.</summary>
        public static string GetTempDir(string directory)
        {
            return Path.Combine(directory, "Temp");
        }

        /// <summary>The WSA backup folder under a data folder.</summary>
        public static string GetWSABackupDir(string directory)
        {
            return Path.Combine(directory, "Backup");
        }
    }

    /// <summary>Hands the agents' plans out of the server monitor's agent states.</summary>
    public sealed class AgentPlanManager
    {
        public AgentPlanManager(ServerMonitor serverMonitor)
        {
            ServerMonitor = serverMonitor;
        }

        public ServerMonitor ServerMonitor { get; }
    }
}

namespace SCMLib.HostImpl.AuditArchive
{
    /// <summary>Runs an upload pass of the audit archive every midnight until stopped.</summary>
    public sealed class AuditArchiveUploader : ThreadWrapper, IDisposable
    {
        /// <summary>Starts the thread; returns the seconds until its first pass (midnight).</summary>
        public new int Start()
        {
            base.Start();
            return SecondsToMidnight();
        }

        private static int SecondsToMidnight()
        {
            DateTime now = DateTime.Now;
            return (int)(now.Date.AddDays(1) - now).TotalSeconds;
        }

        protected override void ThreadImpl()
        {
            while (!WaitForStop(Math.Max(1, SecondsToMidnight()) * 1000))
                Tracer.TraceFormatInfo("Audit archive upload pass at {0:o}.", DateTime.Now);
        }

        public void Dispose()
        {
        }
    }
}

namespace SCMLib.UsageStatistics
{
    /// <summary>Collects the host's usage statistics and hands them to the sender.</summary>
    public sealed class UsageStatisticUpdater
    {
        public UsageStatisticUpdater(IUsageStatisticSender sender, ConfigurationManager configurationManager, string libraryDirectory, string backupDirectory)
        {
            Sender = sender;
            ConfigurationManager = configurationManager;
            LibraryDirectory = libraryDirectory;
            BackupDirectory = backupDirectory;
        }

        public IUsageStatisticSender Sender { get; }
        public ConfigurationManager ConfigurationManager { get; }
        public string LibraryDirectory { get; }
        public string BackupDirectory { get; }
    }
}

namespace SCMLib.StateInTime.Library.EllavanLogging
{
    public interface ITraceLogger
    {
        void Trace(string message);
    }

    /// <summary>Traces under its own source name.</summary>
    public sealed class SourceIdTraceLogger : ITraceLogger
    {
        public SourceIdTraceLogger(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void Trace(string message)
        {
            Tracer.TraceInfo(SourceName + ": " + message);
        }
    }

    public interface IHealthLogger
    {
        void LogHealth(string source, string message);
    }

    /// <summary>A health logger whose target is set later; until then messages are dropped.</summary>
    public sealed class HealthLoggerProxy : IHealthLogger
    {
        public IHealthLogger HealthLogger { get; set; }

        public void LogHealth(string source, string message)
        {
            HealthLogger?.LogHealth(source, message);
        }
    }

    public interface ISmartHealthLogger
    {
        void LogHealth(string message);
    }

    public sealed class SmartHealthLoggerTracer : ISmartHealthLogger
    {
        private readonly ITraceLogger traceLogger;

        public SmartHealthLoggerTracer(ITraceLogger traceLogger)
        {
            this.traceLogger = traceLogger;
        }

        public void LogHealth(string message)
        {
            traceLogger.Trace(message);
        }
    }

    public sealed class SmartHealthLoggerToHealthLoggerAdapter : ISmartHealthLogger
    {
        private readonly IHealthLogger healthLogger;

        public SmartHealthLoggerToHealthLoggerAdapter(IHealthLogger healthLogger)
        {
            this.healthLogger = healthLogger;
        }

        public void LogHealth(string message)
        {
            healthLogger.LogHealth("StateInTime", message);
        }
    }

    /// <summary>Sends each message to all of its loggers.</summary>
    public sealed class SmartHealthLoggerCompositor : ISmartHealthLogger
    {
        private readonly ISmartHealthLogger[] loggers;

        public SmartHealthLoggerCompositor(params ISmartHealthLogger[] loggers)
        {
            this.loggers = loggers;
        }

        public void LogHealth(string message)
        {
            foreach (ISmartHealthLogger logger in loggers)
                logger.LogHealth(message);
        }
    }
}

namespace SCMLib.ServerAnalysis
{
    /// <summary>The agents the host has heard from, by address, with the time last heard.</summary>
    public sealed class RemoteAgentStates
    {
        private readonly ConcurrentDictionary<string, DateTime> lastSeen = new ConcurrentDictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);

        public void Touch(string agent)
        {
            lastSeen[agent] = DateTime.UtcNow;
        }

        public int Count => lastSeen.Count;
    }

    /// <summary>Takes the state-in-time sessions the server monitor finds.</summary>
    public interface IServerSessionConsumer
    {
    }

    /// <summary>Writes health messages to the trace under "Health".</summary>
    public sealed class TracingHealthLogger : IHealthLogger, ISmartHealthLogger
    {
        public void LogHealth(string source, string message)
        {
            Tracer.TraceFormatInfo("Health [{0}]: {1}", source, message);
        }

        public void LogHealth(string message)
        {
            LogHealth("Server", message);
        }
    }

    /// <summary>The host's monitor of the audited server: holds the agents' states and the health loggers.</summary>
    public sealed class ServerMonitor : ThreadWrapper, IDisposable
    {
        private readonly TracingHealthLogger healthLogger = new TracingHealthLogger();

        public ServerMonitor(IConfigServer configServer, ConfigurationManager configurationManager, AuditArchiveUploader auditArchiveUploader, UsageStatisticUpdater usageStatistic)
        {
            ConfigServer = configServer;
            ConfigurationManager = configurationManager;
            AuditArchiveUploader = auditArchiveUploader;
            UsageStatistic = usageStatistic;
        }

        public IConfigServer ConfigServer { get; }
        public ConfigurationManager ConfigurationManager { get; }
        public AuditArchiveUploader AuditArchiveUploader { get; }
        public UsageStatisticUpdater UsageStatistic { get; }

        public IHealthLogger HealthLogger => healthLogger;
        public ISmartHealthLogger SmartHealthLogger => healthLogger;
        public IServerSessionConsumer ServerSessionConsumer { get; set; }
        public RemoteAgentStates RemoteAgentStates { get; } = new RemoteAgentStates();

        protected override void ThreadImpl()
        {
            healthLogger.LogHealth("Server monitor started.");
            while (!WaitForStop(5000))
            {
            }
            healthLogger.LogHealth("Server monitor stopped.");
        }

        public void Dispose()
        {
        }
    }
}

namespace SCMLib.RiskAssessment
{
    public sealed class RiskAssessmentManager
    {
        public RiskAssessmentManager(ConfigurationManager configurationManager, IHealthLogger healthLogger, ITraceLogger traceLogger)
        {
            ConfigurationManager = configurationManager;
            HealthLogger = healthLogger;
            TraceLogger = traceLogger;
        }

        public ConfigurationManager ConfigurationManager { get; }
        public IHealthLogger HealthLogger { get; }
        public ITraceLogger TraceLogger { get; }
    }
}

namespace SCMLib.StateInTime.Library.Common.ConfigurationProvider
{
    public interface IConfigurationProvider : IDisposable
    {
        /// <summary>The node at the path, or null.</summary>
        IACNode GetConfiguration(string path);
    }

    public sealed class ConfigManagerConfigurationProvider : IConfigurationProvider
    {
        private readonly ConfigurationManager configurationManager;

        public ConfigManagerConfigurationProvider(ConfigurationManager configurationManager)
        {
            this.configurationManager = configurationManager;
        }

        public IACNode GetConfiguration(string path)
        {
            return configurationManager.ConfigServer.RetrieveByPathIfExists(path);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>Traces each path whose configuration differs from the one read before.</summary>
    public sealed class LoggingChangesConfigurationProviderWrapper : IConfigurationProvider
    {
        private readonly IConfigurationProvider inner;
        private readonly ITraceLogger traceLogger;
        private readonly Dictionary<string, string> last = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public LoggingChangesConfigurationProviderWrapper(IConfigurationProvider inner, ITraceLogger traceLogger)
        {
            this.inner = inner;
            this.traceLogger = traceLogger;
        }

        public IACNode GetConfiguration(string path)
        {
            IACNode node = inner.GetConfiguration(path);
            string text = node?.ToStringPresentation() ?? string.Empty;
            lock (last)
            {
                if (!last.TryGetValue(path, out string before) || before != text)
                    traceLogger.Trace("Configuration changed: " + path);
                last[path] = text;
            }
            return node;
        }

        public void Dispose()
        {
            inner.Dispose();
        }
    }

    /// <summary>Reads each path once and keeps it until disposed.</summary>
    public sealed class LazyCachingConfigurationProvider : IConfigurationProvider
    {
        private readonly IConfigurationProvider inner;
        private readonly Dictionary<string, IACNode> cache = new Dictionary<string, IACNode>(StringComparer.OrdinalIgnoreCase);

        public LazyCachingConfigurationProvider(IConfigurationProvider inner)
        {
            this.inner = inner;
        }

        public IACNode GetConfiguration(string path)
        {
            lock (cache)
            {
                if (!cache.TryGetValue(path, out IACNode node))
                    cache[path] = node = inner.GetConfiguration(path);
                return node;
            }
        }

        public void Dispose()
        {
            lock (cache)
                cache.Clear();
            inner.Dispose();
        }
    }
}

namespace SCMLib.StateInTime.StorageManager
{
    public sealed class BulkStateManagerProvider
    {
        public BulkStateManagerProvider(ITraceLogger traceLogger)
        {
            TraceLogger = traceLogger;
        }

        public ITraceLogger TraceLogger { get; }
    }
}

namespace SCMLib.StateInTime.Library.SnapshotSync
{
    /// <summary>The state-in-time sessions of an audited system kept in a folder.</summary>
    public sealed class SitSessionsProvider
    {
        public SitSessionsProvider(string folder)
        {
            Folder = folder;
        }

        public string Folder { get; }
    }
}

namespace SCMLib.StateInTime.SessionProvider
{
    public static class SessionProviderFactory
    {
        /// <summary>The sessions kept on this host, in the short-term folder.</summary>
        public static SitSessionsProvider GetLocalAuditedSystemSitSessionsProvider(string auditedSystem)
        {
            return new SitSessionsProvider(Path.Combine(Globals.ShortTermDir, "Sit", auditedSystem));
        }

        /// <summary>The sessions uploaded to remote storage, in the backup folder.</summary>
        public static SitSessionsProvider GetRemoteAuditedSystemSitSessionsProvider(string auditedSystem)
        {
            return new SitSessionsProvider(Path.Combine(SCMLib.HostImpl.HostServices.GetWSABackupDir(Globals.ShortTermDir), "Sit", auditedSystem));
        }
    }
}

namespace SCMLib.StateInTime.ProviderManager
{
    /// <summary>Runs the state-in-time providers and raises the session events the storage manager follows.</summary>
    public sealed class StateInTimeProviderManager : ThreadWrapper, IServerSessionConsumer
    {
        public StateInTimeProviderManager(ConfigurationManager configurationManager, IConfigurationProvider configurationProvider, BulkStateManagerProvider bulkStateManagerProvider, IHealthLogger healthLogger, ISmartHealthLogger smartHealthLogger, ITraceLogger traceLogger, Func<string, SitSessionsProvider> localSessions, Func<string, SitSessionsProvider> remoteSessions, RiskAssessmentManager riskAssessmentManager, UsageStatisticUpdater usageStatistic)
        {
            ConfigurationProvider = configurationProvider;
            TraceLogger = traceLogger;
        }

        public IConfigurationProvider ConfigurationProvider { get; }
        public ITraceLogger TraceLogger { get; }

        public event EventHandler ZeroSessionUpdatedOnDatabase;
        public event EventHandler SessionUploadedToRemoteStorage;
        public event EventHandler SessionRemovedFromRemoteStorage;

        protected override void ThreadImpl()
        {
            TraceLogger.Trace("State in time provider manager started.");
            while (!WaitForStop(5000))
            {
            }
            TraceLogger.Trace("State in time provider manager stopped.");
        }
    }
}

namespace SCMLib.StateInTime.StorageAudit
{
    /// <summary>The state-in-time storage manager: keeps the display state of the sessions.</summary>
    public sealed class StateInTimeManager
    {
        private readonly ITraceLogger traceLogger;
        private volatile bool running;

        public StateInTimeManager(SCMLib.StateInTime.ProviderManager.StateInTimeProviderManager providerManager, IConfigurationProvider configurationProvider, BulkStateManagerProvider bulkStateManagerProvider, IConfigServer configServer, IHealthLogger healthLogger, ITraceLogger traceLogger, Func<string, SitSessionsProvider> remoteSessions)
        {
            this.traceLogger = traceLogger;
        }

        public void Start()
        {
            running = true;
            traceLogger.Trace("State in time storage manager started.");
        }

        public void Stop()
        {
            running = false;
            traceLogger.Trace("State in time storage manager stopped.");
        }

        public void UpdateDisplayState()
        {
            if (running)
                traceLogger.Trace("Display state updated.");
        }
    }
}
