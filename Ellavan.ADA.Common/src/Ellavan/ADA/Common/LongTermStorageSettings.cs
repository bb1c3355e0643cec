/*
 * Serializable holder for long-term storage settings: a path, a retention period and optional
 * custom credentials, with the password kept as a SecureString. It only stores values and checks
 * none of them.
 */
namespace Ellavan.ADA.Common
{
    using System.Security;

    [System.Serializable]
    public class LongTermStorageSettings
    {
        private string path;

        private int retentionPeriod;

        private string userName;

        private SecureString password;

        /// <summary>
        /// Nothing here links this flag to UserName or Password.
        /// </summary>
        private bool useCustomCredentials;

        public string Path { get { return this.path; } set { this.path = value; } }
        public int RetentionPeriod { get { return this.retentionPeriod; } set { this.retentionPeriod = value; } }
        public string UserName { get { return this.userName; } set { this.userName = value; } }
        public SecureString Password { get { return this.password; } set { this.password = value; } }
        public bool UseCustomCredentials { get { return this.useCustomCredentials; } set { this.useCustomCredentials = value; } }
    }
}
