/*
 * Plain mutable holder for the tenant, repository and credentials used to reach Exchange Online.
 * Each property reads and writes its backing field with no checks, so null or empty values pass
 * through unchanged.
 */
namespace Ellavan.O365.ExchangeOnline
{
    public class ExchangeOnlineProviderSettings
    {
        /// <summary>
        /// Every field stays null until its setter runs.
        /// </summary>
        private string tenant;
        private string repository;
        private string username;
        private string password;

        public string Tenant
        {
            get
            {
                return tenant;
            }
            set
            {
                tenant = value;
            }
        }

        public string Repository
        {
            get
            {
                return repository;
            }
            set
            {
                repository = value;
            }
        }

        public string Username
        {
            get
            {
                return username;
            }
            set
            {
                username = value;
            }
        }

        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                password = value;
            }
        }
    }
}
