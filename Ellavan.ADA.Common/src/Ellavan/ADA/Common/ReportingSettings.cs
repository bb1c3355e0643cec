/*
 * Holds the connection settings for a reporting database and fills them from the configuration
 * data model. ReportingSettings is a plain property holder, and its ToString writes name=value
 * lines for logging without the password. The two converters copy the same six fields. Only the
 * one taking a whole container configuration also copies DatabaseVersion, from its common
 * metadata; the other leaves it at 0.
 */
using System;
using Ellavan.Auditing.Services;

namespace Ellavan.ADA.Common
{
    using System;
    using System.Security;

    public class ReportingSettings
    {
        #region Public Members - Properties

        public bool Enabled { get; set; }
        public string SqlServerInstance { get; set; }
        public string Database { get; set; }
        public bool WindowsAuthentication { get; set; }
        public string UserName { get; set; }
        public SecureString Password { get; set; }
        public int DatabaseVersion { get; set; }

        #endregion

		public override string ToString()
		{
			char delim = '\n';
			string nameValueSeparator = "=";

			// Every pair ends with '\n', including the last, and null strings print as empty.
			// Example: "Enabled=True\nDatabase=\nVersion=0\n…". UserName is labelled Account and
			// DatabaseVersion is labelled Version.
			return "Enabled" + nameValueSeparator + Enabled.ToString() + delim +
			"Database" + nameValueSeparator + (Database ?? string.Empty) + delim +
			"Version" + nameValueSeparator + DatabaseVersion.ToString() + delim +
			"SqlServer" + nameValueSeparator + (SqlServerInstance ?? string.Empty) + delim +
			"Account" + nameValueSeparator + (UserName ?? string.Empty) + delim +
			"WinAuth" + nameValueSeparator + WindowsAuthentication.ToString() + delim;
		}
    }

	public static class ReportingSettingsConverter
	{
		/// <summary>
		/// Reads configuration.ReportingSettings and configuration.CommonSettings.Meta without null
		/// checks, so all three must be non-null.
		/// </summary>
		public static ReportingSettings ConvertFromCommonContainerConfiguration(Ellavan.AuditCoreHelpers.ConfigurationDataModel.CommonContainerConfiguration configuration)
		{
			ReportingSettings reportingSettings = new ReportingSettings();
			reportingSettings.UserName = configuration.ReportingSettings.UserName;
			reportingSettings.Enabled = configuration.ReportingSettings.Enabled;
			reportingSettings.Database = configuration.ReportingSettings.Database;
			reportingSettings.Password = configuration.ReportingSettings.Password;
			reportingSettings.WindowsAuthentication = configuration.ReportingSettings.WindowsAuthentication;
			reportingSettings.SqlServerInstance = configuration.ReportingSettings.SqlServerInstance;
			reportingSettings.DatabaseVersion = configuration.CommonSettings.Meta.DatabaseVersion;

			return reportingSettings;
		}

		/// <summary>
		/// DatabaseVersion is not available from this source and stays at its default of 0.
		/// </summary>
		public static ReportingSettings ConvertFromCommonReportingSettings(Ellavan.AuditCoreHelpers.ConfigurationDataModel.ReportingSettings commonReportingSettings)
		{
			ReportingSettings reportingSettings = new ReportingSettings();
			reportingSettings.UserName = commonReportingSettings.UserName;
			reportingSettings.Enabled = commonReportingSettings.Enabled;
			reportingSettings.Database = commonReportingSettings.Database;
			reportingSettings.Password = commonReportingSettings.Password;
			reportingSettings.WindowsAuthentication = commonReportingSettings.WindowsAuthentication;
			reportingSettings.SqlServerInstance = commonReportingSettings.SqlServerInstance;

			return reportingSettings;
		}
	}
}
