// Part of EllaVan.ChangeReporterConfigurator, missing from the tree and written from its callers, the
// change-reporter providers (090): the console's configuration that providers read (repository,
// mail and SQL reporting settings) and its table of providers. Only the members the providers use;
// the console that fills and keeps them is not in the tree.
using System;
using System.Collections.Generic;

namespace EllaVan.ChangeReporterConfigurator
{
    public class ChangeReporterConfigurator
    {
        public ChangeReporterConfiguration Configuration { get; set; } = new ChangeReporterConfiguration();

        /// <summary>The providers the console knows, by provider name (089 and 090 read their ProviderOrder).</summary>
        public Dictionary<string, ProviderReference> MetaProviders { get; } = new Dictionary<string, ProviderReference>();

        /// <summary>Raised when a provider page writes its configuration back (ProviderReference.Update).</summary>
        public event EventHandler ProviderConfigurationUpdated;

        internal void OnProviderConfigurationUpdated(ProviderReference providerReference)
        {
            if (ProviderConfigurationUpdated != null)
                ProviderConfigurationUpdated(providerReference, EventArgs.Empty);
        }
    }

    public class ChangeReporterConfiguration
    {
        public ChangeReporterSettings Settings { get; set; } = new ChangeReporterSettings();
    }

    public class ChangeReporterSettings
    {
        public RepositorySettings RepositorySettings { get; set; } = new RepositorySettings();
        public SMTPSettings SMTPSettings { get; set; } = new SMTPSettings();
        public SQLReportingSettings SQLReportingSettings { get; set; } = new SQLReportingSettings();
    }

    public class RepositorySettings
    {
        /// <summary>The folder of the collected data; callers append names to it directly, so it ends with a separator.</summary>
        public string StoreDataPath { get; set; } = string.Empty;
        /// <summary>Days a session is kept.</summary>
        public int SessionRetension { get; set; }
        public bool LongTermArchivingPeriodEnabled { get; set; }
        /// <summary>Months the long-term archive keeps.</summary>
        public int LongTermArchivingPeriod { get; set; }
    }

    public class SMTPSettings
    {
        public string ServerName { get; set; } = string.Empty;
        public int Port { get; set; } = 25;
        public string FromAddress { get; set; } = string.Empty;
        public string UserName { get; set; } = string.Empty;
        public bool UseSmtpAuthChecked { get; set; }
        public string FIPSUnencryptedUserPassword { get; set; } = string.Empty;
        public bool UseSSL { get; set; }
        public bool UseSSLImpliced { get; set; }
    }

    public class SQLReportingSettings
    {
        public bool SQLReportingEnabled { get; set; }
    }
}
