/*
 * Stores the settings for one database connection: an enabled flag, the authentication mode, the
 * user name, the database, the SQL Server instance, the password and the database version. Every
 * field is readonly and set once in the constructor. Equals and GetHashCode treat two instances as
 * equal only when all seven values match, including the password.
 */
namespace Ellavan.Common.Sit.Database.Configuration
{
    /// <summary>
    /// Thread safe this class is thread safe
    /// </summary>
    public class ConnectionConfiguration
    {
        private readonly bool _enabled;
        private readonly bool _windowsAuthentication;
        private readonly string _userName;
        private readonly string _database;
        private readonly string _sqlServerInstance;
        private readonly string _password;
        private readonly int _databaseVersion;

        /// <summary>
        /// No argument is checked, so null strings are stored as given, and Equals and GetHashCode
        /// handle them.
        /// </summary>
        public ConnectionConfiguration(bool enabled, bool windowsAuthentication, string userName, string database, string sqlServerInstance, string password, int databaseVersion)
        {
            _enabled = enabled;
            _windowsAuthentication = windowsAuthentication;
            _userName = userName;
            _database = database;
            _sqlServerInstance = sqlServerInstance;
            _password = password;
            _databaseVersion = databaseVersion;
        }

        public bool Enabled
        {
            get { return _enabled; }
        }

        public bool WindowsAuthentication
        {
            get { return _windowsAuthentication; }
        }

        public string UserName
        {
            get { return _userName; }
        }

        public string Database
        {
            get { return _database; }
        }

        public string SqlServerInstance
        {
            get { return _sqlServerInstance; }
        }

        /// <summary>
        /// The attribute is attached only here. The password is still part of Equals and
        /// GetHashCode, so two configurations that differ only in password are unequal.
        /// </summary>
        [ReflectionLogger.MaskValue]
        public string Password
        {
            get { return _password; }
        }

        public int DatabaseVersion
        {
            get { return _databaseVersion; }
        }

        public override bool Equals(object obj)
        {
            var other = obj as ConnectionConfiguration;
            if (other == null)
                return false;

            // The static string.Equals makes an ordinal, case-sensitive comparison and counts two
            // nulls as equal, so unset fields on both sides match.
            return
                Enabled == other.Enabled &&
                WindowsAuthentication == other.WindowsAuthentication &&
                string.Equals(UserName, other.UserName) &&
                string.Equals(Database, other.Database) &&
                string.Equals(SqlServerInstance, other.SqlServerInstance) &&
                string.Equals(Password, other.Password) &&
                DatabaseVersion == other.DatabaseVersion;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Boolean hashes are 1 for true and 0 for false. With Enabled true and
                // WindowsAuthentication false, result goes 1, then (1*397)^0 = 397.
                var result = Enabled.GetHashCode();
                result = (result*397) ^ WindowsAuthentication.GetHashCode();
                // A null string adds 0, which matches Equals treating two nulls as equal.
                result = (result * 397) ^ (UserName != null ? UserName.GetHashCode() : 0);
                result = (result * 397) ^ (Database != null ? Database.GetHashCode() : 0);
                result = (result * 397) ^ (SqlServerInstance != null ? SqlServerInstance.GetHashCode() : 0);
                result = (result * 397) ^ (Password != null ? Password.GetHashCode() : 0);
                result = (result * 397) ^ DatabaseVersion;
                return result;
            }
        }
    }
}
