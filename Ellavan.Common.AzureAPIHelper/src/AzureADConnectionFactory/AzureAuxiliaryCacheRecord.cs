/*
 * Serializable record of the cached settings for one tenant and application: tenant id and name,
 * service and application app ids, and whether only PowerShell should be used. Each property reads
 * and writes its own backing field without checks.
 */
using System;

namespace Ellavan.Common.AzureApiHelper.AzureADConnectionFactory
{
    [Serializable]
    public class AzureAuxiliaryCacheRecord
    {
        private bool _usePowershellOnly;
        private string _tenantId;
        private string _tenantName;
        private string _serviceAppId;
        private string _applicationAppId;

        public string tenantId { get => _tenantId; set => _tenantId = value; }
        public string tenantName { get => _tenantName; set => _tenantName = value; }
        public string serviceAppId { get => _serviceAppId; set => _serviceAppId = value; }
        public bool usePowershellOnly { get => _usePowershellOnly; set => _usePowershellOnly = value; }
        public string applicationAppId { get => _applicationAppId; set => _applicationAppId = value; }
    }
}
