using System.Security;
using Ellavan.AuditCore;
using Ellavan.Common.Services.Security;

namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    public class AuditArchiveConfigurationLoader
    {
        IACNode auditArchiveNode;
        IACNode commonStorageNode;
        readonly IConfigServer configServer;

        public AuditArchiveConfigurationLoader(IConfigServer configServer)
        {
            this.configServer = configServer;
        }

        /// <summary>
        /// Gets the path.
        /// </summary>
        public string Path => AuditArhiveNode.GetAttributeString(ConfigServerNames.AuditArchivePath);

        /// <summary>
        /// Gets the retention period for audited data.
        /// </summary>
        public int RetentionPeriodForAuditedData => AuditArhiveNode.GetAttributeInt32(ConfigServerNames.RetentionPeriodForAuditedData, 24);

        /// <summary>
        /// Gets the retention period for sessions.
        /// </summary>
        public int RetentionPeriodForSessions => AuditArhiveNode.GetAttributeInt32(ConfigServerNames.RetentionPeriodForSessions, 60);

        /// <summary>
        /// Gets whether to use long-term storage account.
        /// </summary>
        public bool UseCustomAccount => AuditArhiveNode.GetAttributeBool(ConfigServerNames.AuditArchiveUseCustomAccount);

        /// <summary>
        /// Gets the AuditArhiveNode.
        /// </summary>
        public IACNode AuditArhiveNode => auditArchiveNode ?? (auditArchiveNode = configServer.RetrieveByPath(ConfigServerNames.CommonAuditArchivePath));

        /// <summary>
        /// Gets the CommonLongTermArchiveNode.
        /// </summary>
        public IACNode CommonLongTermArchiveNode => commonStorageNode ?? (commonStorageNode = configServer.RetrieveByPath(ConfigServerNames.CommonLongTermArchivePath));

        /// <summary>
        /// Get the name of the account.
        /// </summary>
        public string Account => CommonLongTermArchiveNode.GetAttributeString(ConfigServerNames.ActiveStorageAccount, string.Empty);

        /// <summary>
        /// Get the password of the account.
        /// </summary>
        public SecureString Password => SecureStringServices.StringToSecureString(CommonLongTermArchiveNode.GetAttributeString(ConfigServerNames.ActiveStoragePassword, string.Empty));
    }
}
