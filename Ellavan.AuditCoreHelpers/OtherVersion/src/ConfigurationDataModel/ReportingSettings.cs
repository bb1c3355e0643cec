namespace Ellavan.AuditCoreHelpers.ConfigurationDataModel
{
    using System.Security;

    /// <summary>
    /// Reporting settings.
    /// </summary>
    public class ReportingSettings
    {
        /// <summary>
        /// Gets or sets database name.
        /// </summary>
        public string Database { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether reporting to SQL is enabled.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets SQL Server instance name.
        /// </summary>
        public string SqlServerInstance { get; set; }

        /// <summary>
        /// Gets or sets user name to access SQL Server.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets password to access SQL Server.
        /// </summary>
        public SecureString Password { get; set; }

        /// <summary>
        /// Gets or sets SQL server authentication type.
        /// </summary>
        public bool WindowsAuthentication { get; set; }
    }
}
