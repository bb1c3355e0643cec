/*
 * Holds three unsigned tuning values for the permissions collector, fixed at construction: the
 * batch sizes for security-principal and recipient lookups, and a cache size. The parameterless
 * constructor keeps the defaults of 95, 95 and 5,000,000. The other constructor replaces all three
 * at once and checks no range, so zero is accepted.
 */
namespace Ellavan.O365.MailboxPermissions
{
    public class MailboxPermissionsCollectorSettings
    {
        public const uint GetSecurityPrincipalBatchSizeDefaultValue = 95;
        public const uint GetRecipientBatchSizeDefaultValue = 95;
        public const uint PermissionsCollectorCachesSizeDefaultValue = 5*1000*1000; // by 100 Bytes = 500Mb

        /// <summary>
        /// The initializers supply the defaults; the three-argument constructor overwrites them,
        /// which readonly fields allow inside a constructor.
        /// </summary>
        private readonly uint getSecurityPrincipalBatchSize = GetSecurityPrincipalBatchSizeDefaultValue;
        private readonly uint getRecipientBatchSize = GetRecipientBatchSizeDefaultValue;
        private readonly uint permissionsCollectorCachesSize = PermissionsCollectorCachesSizeDefaultValue;

        public MailboxPermissionsCollectorSettings()
        {

        }

        public MailboxPermissionsCollectorSettings(uint getSecurityPrincipalBatchSize, uint getRecipientBatchSize, uint permissionsCollectorCachesSize)
        {
            this.getSecurityPrincipalBatchSize = getSecurityPrincipalBatchSize;
            this.getRecipientBatchSize = getRecipientBatchSize;
            this.permissionsCollectorCachesSize = permissionsCollectorCachesSize;
        }

        public uint GetSecurityPrincipalBatchSize => this.getSecurityPrincipalBatchSize;
        public uint GetRecipientBatchSize => this.getRecipientBatchSize;
        public uint PermissionsCollectorCachesSize => this.permissionsCollectorCachesSize;
    }
}
