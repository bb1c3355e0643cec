/*
 * Reads audit archive settings from two fixed configuration nodes. Path, both retention periods
 * and the custom-account flag come from the common audit-archive node. Account and password come
 * from the common long-term-archive node. Each node is fetched by path on the first property that
 * needs it and then cached per instance, while the attribute values themselves are read again on
 * every property get.
 */
using System.Security;
using Ellavan.AuditCore;
using Ellavan.Common.Services.Security;

namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    public class AuditArchiveConfigurationLoader
    {
        #region Constructors

        public AuditArchiveConfigurationLoader(IConfigServer configServer)
        {
            _configServer = configServer;
        }

        #endregion
        #region Properties

        public string Path
        {
            get { return AuditArhiveNode.GetAttributeString(ConfigServerNames.AuditArchivePath); }
        }

        public int RetentionPeriodForAuditedData
        {
            // 24 is passed as the fallback for when the attribute is absent; the unit is whatever
            // the stored value uses.
            get { return AuditArhiveNode.GetAttributeInt32(ConfigServerNames.RetentionPeriodForAuditedData, 24); }
        }

        public int RetentionPeriodForSessions
        {
            // The same pattern as the audited-data period, but with 60 as the fallback.
            get { return AuditArhiveNode.GetAttributeInt32(ConfigServerNames.RetentionPeriodForSessions, 60); }
        }

        public bool UseCustomAccount
        {
            // No fallback is passed here, unlike the two retention getters above.
            get { return AuditArhiveNode.GetAttributeBool(ConfigServerNames.AuditArchiveUseCustomAccount); }
        }

        public string Account
        {
            // Account and Password come from the long-term-archive node, not the audit-archive
            // node, and both fall back to an empty string.
            get { return CommonLongTermArchiveNode.GetAttributeString(ConfigServerNames.ActiveStorageAccount, string.Empty); }
        }

        public SecureString Password
        {
            get
            {
                // The stored plain string is converted on each read, so every call builds its
                // SecureString from the current attribute value.
                return SecureStringServices.StringToSecureString(CommonLongTermArchiveNode.GetAttributeString(ConfigServerNames.ActiveStoragePassword, string.Empty));
            }
        }

        public IACNode AuditArhiveNode
        {
            get
            {
                if (_archiveNode == null)
                {
                    // A null from RetrieveByPath is not cached, so the next access fetches it
                    // again.
                    _archiveNode = _configServer.RetrieveByPath(ConfigServerNames.CommonAuditArchivePath);
                }
                return _archiveNode;
            }
        }

        public IACNode CommonLongTermArchiveNode
        {
            get
            {
                if (_commonLongTermArchiveNode == null)
                {
                    _commonLongTermArchiveNode = _configServer.RetrieveByPath(ConfigServerNames.CommonLongTermArchivePath);
                }
                return _commonLongTermArchiveNode;
            }
        }

        #endregion
        #region Fields

        private IACNode _archiveNode;

        private IACNode _commonLongTermArchiveNode;

        private IConfigServer _configServer;

        #endregion
    }
}
