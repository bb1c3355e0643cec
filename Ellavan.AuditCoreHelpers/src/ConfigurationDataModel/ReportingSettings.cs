/*
 * Holds reporting settings as plain read-write properties with no validation. A new instance has
 * null strings, a null Password and both flags false.
 */
namespace Ellavan.AuditCoreHelpers.ConfigurationDataModel
{
    using System.Security;

    public class ReportingSettings
    {
        private string _database;

        private bool _enabled;

        private string _sqlServerInstance;

        private string _userName;

        /// <summary>
        /// The property hands out and takes this same SecureString instance, so disposing the
        /// returned value also disposes the one stored here.
        /// </summary>
        private SecureString _password;

        private bool _windowsAuthentication;

        public string Database
        {
            get => this._database;
            set => this._database = value;
        }

        public bool Enabled
        {
            get => this._enabled;
            set => this._enabled = value;
        }

        public string SqlServerInstance
        {
            get => this._sqlServerInstance;
            set => this._sqlServerInstance = value;
        }

        public string UserName
        {
            get => this._userName;
            set => this._userName = value;
        }

        public SecureString Password
        {
            get => this._password;
            set => this._password = value;
        }

        public bool WindowsAuthentication
        {
            get => this._windowsAuthentication;
            set => this._windowsAuthentication = value;
        }
    }
}
