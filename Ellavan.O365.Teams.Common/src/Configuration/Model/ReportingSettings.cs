/*
 * Describes reporting database settings: whether reporting is on, the target instance and
 * database, and either Windows authentication or a user name and password. ApplyDefaults merges a
 * plan's copy with the common copy.
 */
using System.Security;

namespace Ellavan.O365.Teams.Common.Configuration.Model
{
    public class ReportingSettings
    {
        private bool _enabled;
        private bool _useDefault;
        private string _sqlServerInstance;
        private string _database;
        private bool _windowsAuthentication;
        private string _userName;
        private SecureString _password;

        public bool Enabled
        {
            get { return _enabled; }
            internal set { _enabled = value; }
        }

        public bool UseDefault
        {
            get { return _useDefault; }
            internal set { _useDefault = value; }
        }

        public string SqlServerInstance
        {
            get { return _sqlServerInstance; }
            internal set { _sqlServerInstance = value; }
        }

        public string Database
        {
            get { return _database; }
            internal set { _database = value; }
        }

        public bool WindowsAuthentication
        {
            get { return _windowsAuthentication; }
            internal set { _windowsAuthentication = value; }
        }

        public string UserName
        {
            get { return _userName; }
            internal set { _userName = value; }
        }

        public SecureString Password
        {
            get { return _password; }
            internal set { _password = value; }
        }

        /// <summary>
        /// Enabled stays true only if both copies are enabled, SqlServerInstance is always
        /// replaced, and credentials are copied only when UseDefault is set; Database keeps the
        /// plan's value. Example: plan Enabled true, UseDefault false, and common Enabled false
        /// give Enabled false, the common instance, and the plan's own credentials. commonSettings
        /// must not be null.
        /// </summary>
        public void ApplyDefaults(ReportingSettings commonSettings)
        {
            Enabled &= commonSettings.Enabled;
            SqlServerInstance = commonSettings.SqlServerInstance;
            if (UseDefault)
            {
                WindowsAuthentication = commonSettings.WindowsAuthentication;
                UserName = commonSettings.UserName;
                Password = commonSettings.Password;
            }
        }
    }
}
