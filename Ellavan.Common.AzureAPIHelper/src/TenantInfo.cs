/*
 * Holds a connection application id and a tenant id. Both are set once in the constructor through
 * private setters and are read-only from outside.
 */
namespace Ellavan.Common.AzureApiHelper
{
    public class TenantInfo
    {
        private string _connectionAppId;
        private string _tenantId;
        
        /// <summary>
        /// The values are not checked; null or empty ids are stored as given.
        /// </summary>
        public TenantInfo(string connectionAppId, string tenantId)
        {
            SetConnectionAppId(connectionAppId);
            SetTenant(tenantId);
        }

        public string ConnectionAppId => _connectionAppId;

        private void SetConnectionAppId(string appId)
        {
            _connectionAppId = appId;
        }

        public string TenantId => _tenantId;

        private void SetTenant(string tenant)
        {
            _tenantId = tenant;
        }
    }


}
