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

        /// <summary>The providers of MetaProviders by name (156 offers a report's links to each).</summary>
        public Dictionary<string, EllaVan.ChangeReporterProviderInterfaces.IChangeReporterProviderInterfaces> ChangeReporterProviders
        {
            get
            {
                Dictionary<string, EllaVan.ChangeReporterProviderInterfaces.IChangeReporterProviderInterfaces> providers = new Dictionary<string, EllaVan.ChangeReporterProviderInterfaces.IChangeReporterProviderInterfaces>();
                foreach (KeyValuePair<string, ProviderReference> pair in MetaProviders)
                    providers[pair.Key] = pair.Value.ProviderInterfaces;
                return providers;
            }
        }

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

    public partial class ChangeReporterSettings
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
        /// <summary>The same password under the name 137 reads it by.</summary>
        public string UnencryptedUserPassword { get { return FIPSUnencryptedUserPassword; } set { FIPSUnencryptedUserPassword = value; } }
        /// <summary>The same password under the name 139 reads it by.</summary>
        public string Internal_FIPS_User_Password { get { return FIPSUnencryptedUserPassword; } set { FIPSUnencryptedUserPassword = value; } }
        public bool UseSSL { get; set; }
        public bool UseSSLImpliced { get; set; }
    }

    public class SQLReportingSettings
    {
        public bool SQLReportingEnabled { get; set; }
        // The reporting database (093, 027 session importers).
        public string SQLServer { get; set; } = string.Empty;
        public string DataBase { get; set; } = string.Empty;
        public bool IsIntegratedSecurityEnabled { get; set; } = true;
        public string User { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        /// <summary>The report server (SQL Server Reporting Services) the SQL Report Viewer (156) shows the reports of; this machine's by default.</summary>
        public string SRSReportServer { get; set; } = "http://localhost/ReportServer";
        /// <summary>The report upload replaces the data source on the report server even when it is unchanged (156).</summary>
        public bool OverwriteDataSource { get; set; }
    }
}
