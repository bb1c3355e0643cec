/*
 * Carries the reporting database settings and a connection timeout for the integration. The
 * ReportingSettings object is created along with the instance, and callers change only its
 * members; the timeout starts at 7200 until it is set.
 */
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.ADA.AicIntegration
{
    public class AicConnectionSettings
    {
        private int connectTimeout = 7200;
        /// <summary>
        /// Readonly and with no setter on the property, so this object is never replaced; callers
        /// configure it by assigning its members.
        /// </summary>
        private readonly ReportingSettings reportingSettings = new ReportingSettings();


        public AicConnectionSettings()
        {
        }

        /// <summary>
        /// Both conditions must hold: with Enabled true but Database null, the result is false, and
        /// with a database name but Enabled false, it is also false.
        /// </summary>
        public bool IsIntegrationEnabled()
        {
            return this.ReportingSettings.Enabled && !string.IsNullOrEmpty(this.ReportingSettings.Database);
        }

        public int ConnectTimeout
        {
            get
            {
                return connectTimeout;
            }
            set
            {
                connectTimeout = value;
            }
        }

        public ReportingSettings ReportingSettings
        {
            get
            {
                return this.reportingSettings;
            }
        }

        /// <summary>
        /// Formats only the server, the database and the Windows authentication flag; the timeout
        /// and the Enabled flag are left out.
        /// </summary>
        public override string ToString()
        {
            return string.Format("ServerName: {0} Database: {1} IsWinAuth: {2}", this.ReportingSettings.SqlServerInstance, this.ReportingSettings.Database, this.ReportingSettings.WindowsAuthentication);
        }
    }
}
