// Part of SCMLib, missing from the tree and written from its caller (168 AuditHostService).
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Ellavan.AuditCore;
using SCMLib.ConfServer;
using SCMLib.LogManagement;

namespace SCMLib.ConfServer
{
    /// <summary>The custom certificate named in the WSA global configuration (attribute CustomCertificateThumbprint).</summary>
    public sealed class CustomCertificateInfo
    {
        public CustomCertificateInfo(string thumbprint)
        {
            Thumbprint = thumbprint;
        }

        public string Thumbprint { get; }

        public bool Setted => !string.IsNullOrEmpty(Thumbprint);
    }

    /// <summary>The WSA collector's global configuration.</summary>
    public sealed class WsaGlobalConfig
    {
        public WsaGlobalConfig(CustomCertificateInfo customCertificateInfo, int hostHttpThreadCount)
        {
            CustomCertificateInfo = customCertificateInfo;
            HostHttpThreadCount = hostHttpThreadCount;
        }

        public CustomCertificateInfo CustomCertificateInfo { get; }

        public int HostHttpThreadCount { get; }
    }

    /// <summary>Reads the WSA configuration from the configuration store (\Config\WSA).</summary>
    public static class CollectorConfigLoader
    {
        public const string WsaConfigPath = "\\Config\\WSA";
        public const string GlobalConfigPath = WsaConfigPath + "\\Global";
        private const int DefaultHostHttpThreadCount = 4;

        /// <summary>Throws when the configuration store (the data root) cannot be read.</summary>
        public static void CheckNaRoot()
        {
            ConfigServerFactory.GetInstance().RetrieveByPathIfExists(WsaConfigPath, 0)?.Dispose();
        }

        /// <summary>The global settings at \Config\WSA\Global; defaults for what is not set.</summary>
        public static WsaGlobalConfig ReadWsaGlobalConfigFromCs()
        {
            using (IACNode node = ConfigServerFactory.GetInstance().RetrieveByPathIfExists(GlobalConfigPath))
            {
                string thumbprint = node?.GetAttributeString("CustomCertificateThumbprint", null);
                int threads = node != null ? node.GetAttributeInt32("HostHttpThreadCount", DefaultHostHttpThreadCount) : DefaultHostHttpThreadCount;
                return new WsaGlobalConfig(new CustomCertificateInfo(thumbprint), threads > 0 ? threads : DefaultHostHttpThreadCount);
            }
        }
    }
}

namespace SCMLib.SSLCertification
{
    /// <summary>Looks for the host's certificate in the local machine's personal store and traces what it finds.</summary>
    public static class CertificationHelper
    {
        public const string WsaCertificateSubject = "CN=Ellavan WSA";

        public static void CheckCustomCertificate(CustomCertificateInfo certificateInfo)
        {
            Check(X509FindType.FindByThumbprint, certificateInfo.Thumbprint);
        }

        public static void CheckWSACertificate()
        {
            Check(X509FindType.FindBySubjectDistinguishedName, WsaCertificateSubject);
        }

        private static void Check(X509FindType findType, string value)
        {
            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            try
            {
                store.Open(OpenFlags.ReadOnly);
                int found = store.Certificates.Find(findType, value, false).Count;
                Tracer.TraceFormatInfo(found > 0 ? "Certificate {0} found." : "Certificate {0} not found in the local machine's personal store.", value);
            }
            finally
            {
                store.Close();
            }
        }
    }
}

namespace SCMLib.ConfigurationManagement
{
    /// <summary>A section of the WSA configuration (a node under \Config\WSA) that the host follows.</summary>
    public interface ICustomSettingsHandler
    {
        string SectionName { get; }

        /// <summary>Takes the section's node as it stands now (null when the section is not set).</summary>
        void Apply(IACNode section);
    }

    /// <summary>Keeps the attributes of its section as text, as last read.</summary>
    public abstract class CustomSettingsHandler : ICustomSettingsHandler
    {
        private Dictionary<string, string> settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        protected CustomSettingsHandler(string sectionName)
        {
            SectionName = sectionName;
        }

        public string SectionName { get; }

        public IDictionary<string, string> Settings => settings;

        public void Apply(IACNode section)
        {
            var read = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (section != null)
            {
                foreach (KeyValuePair<string, IACNodeAttribute> attribute in section.AttributesDict)
                    read[attribute.Key] = attribute.Value.GetString();
            }
            settings = read;
            Tracer.TraceFormatInfo("Settings {0}: {1} value(s).", SectionName, read.Count);
        }
    }

    public sealed class WsaConfigurationHandler : CustomSettingsHandler
    {
        public WsaConfigurationHandler() : base("WsaConfiguration") { }
    }

    public sealed class AgentFineTuningHandler : CustomSettingsHandler
    {
        public AgentFineTuningHandler() : base("AgentFineTuning") { }
    }

    public sealed class AuditedSitPlacesHandler : CustomSettingsHandler
    {
        public AuditedSitPlacesHandler() : base("AuditedSitPlaces") { }
    }

    public sealed class WsaSoftwareProviderHandler : CustomSettingsHandler
    {
        public WsaSoftwareProviderHandler() : base("WsaSoftwareProvider") { }
    }

    /// <summary>
    /// The host's view of its configuration in the store: each custom settings handler gets its
    /// section (\Config\WSA\&lt;section&gt;) when added and, with workers, again on each change.
    /// </summary>
    public sealed class ConfigurationManager : IDisposable
    {
        private readonly bool initWorkers;
        private readonly IConfigSubscriptionsMgr subscriptionMgr;
        private readonly List<IConfigServerSubscription> subscriptions = new List<IConfigServerSubscription>();

        public ConfigurationManager(bool initWorkers, IConfigServer configServer, IConfigSubscriptionsMgr subscriptionMgr)
        {
            this.initWorkers = initWorkers;
            ConfigServer = configServer;
            this.subscriptionMgr = subscriptionMgr;
        }

        public IConfigServer ConfigServer { get; }

        public static string SectionPath(ICustomSettingsHandler handler)
        {
            return CollectorConfigLoader.WsaConfigPath + "\\" + handler.SectionName;
        }

        public void AddCustomSettingsHandler(ICustomSettingsHandler handler)
        {
            string path = SectionPath(handler);
            Apply(handler, path);
            if (!initWorkers)
                return;
            IConfigServerSubscription subscription = subscriptionMgr.CreateSubscription(EnumSubscribeOptions.Node | EnumSubscribeOptions.Subtree, EnumNodeModifyContent.All, path, (s, initial, changes) => Apply(handler, path));
            lock (subscriptions)
                subscriptions.Add(subscription);
            subscription.Start();
        }

        private void Apply(ICustomSettingsHandler handler, string path)
        {
            using (IACNode section = ConfigServer.RetrieveByPathIfExists(path))
                handler.Apply(section);
        }

        public void Dispose()
        {
            lock (subscriptions)
            {
                foreach (IConfigServerSubscription subscription in subscriptions)
                    subscriptionMgr.RemoveSubscription(subscription);
                subscriptions.Clear();
            }
        }
    }
}

namespace SCMLib.StaticReports
{
    /// <summary>The WSA state-in-time reporting section.</summary>
    public sealed class WsaSitReportingHandler : SCMLib.ConfigurationManagement.CustomSettingsHandler
    {
        public WsaSitReportingHandler() : base("WsaSitReporting") { }
    }
}

namespace Ellavan.WSA.Common
{
    public static class PerformanceCounters
    {
        public const string CategoryName = "Ellavan WSA Host";

        /// <summary>Creates the host's performance counter category when it is missing.</summary>
        public static void SetupCategory()
        {
            if (!System.Diagnostics.PerformanceCounterCategory.Exists(CategoryName))
                System.Diagnostics.PerformanceCounterCategory.Create(CategoryName, CategoryName, System.Diagnostics.PerformanceCounterCategoryType.SingleInstance, new System.Diagnostics.CounterCreationDataCollection());
        }
    }
}
