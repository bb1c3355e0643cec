/*
 * Holds one immutable bundle of shared settings: the uploader lock status, timeouts, remote
 * storage, risk assessment, usage statistics and a map of custom certificate locations. The
 * constructor copies each argument into a readonly field, and each property returns its field
 * unchanged, so the object never changes after construction. The dictionary is a reference type
 * stored as passed, so edits made through CustomCertificates or by the caller who supplied it are
 * seen by every reader.
 */
using Ellavan.Common.Azure;
using Ellavan.Common.Compression;
using Ellavan.AuditCore.ConfigServer;
using System.Collections.Generic;
using Ellavan.AuditCore.Configurations;
using Ellavan.AuditCore.Node;


namespace Ellavan.Spa.Common.Sit.Config
{
    internal class CommonConfiguration
    {
        public LockStatus DbUploaderLockStatus => m_DbUploaderLockStatus;

        public Timeouts Timeouts => m_Timeouts;

        public RemoteStorageSettings RemoteStorageSettings => m_RemoteStorageSettings;

        public RiskAssessmentConfiguration RiskAssessmentConfiguration => m_RiskAssessmentConfiguration;

        /// <summary>
        /// Keyed by string; the constructor does no null check, so a missing map comes back here as
        /// null.
        /// </summary>
        public Dictionary<string, CertLocation> CustomCertificates => m_CustomCertificates;

        public UsageStatisticsConfiguration UsageStatisticsConfiguration => m_UsageStatisticsConfiguration;

        /// <summary>
        /// Parameter order differs from field order: certificates come second here but are assigned
        /// last, so positional callers must follow this signature.
        /// </summary>
        public CommonConfiguration(LockStatus p_DbUploaderLockStatus,
                                   Dictionary<string, CertLocation> p_CustomCertificates,
                                   Timeouts p_Timeouts,
                                   RemoteStorageSettings p_RemoteStorageSettings,
                                   RiskAssessmentConfiguration p_RiskAssessmentConfiguration,
                                   UsageStatisticsConfiguration p_UsageStatisticsConfiguration)
        {
            m_DbUploaderLockStatus = p_DbUploaderLockStatus;
            m_Timeouts = p_Timeouts;
            m_RemoteStorageSettings = p_RemoteStorageSettings;
            m_RiskAssessmentConfiguration = p_RiskAssessmentConfiguration;
            m_UsageStatisticsConfiguration = p_UsageStatisticsConfiguration;
            m_CustomCertificates = p_CustomCertificates;
        }

        /// <summary>
        /// Each field is assigned only in the constructor.
        /// </summary>
        private readonly LockStatus m_DbUploaderLockStatus;
        private readonly Timeouts m_Timeouts;
        private readonly RemoteStorageSettings m_RemoteStorageSettings;
        private readonly RiskAssessmentConfiguration m_RiskAssessmentConfiguration;
        private readonly Dictionary<string, CertLocation> m_CustomCertificates;
        private readonly UsageStatisticsConfiguration m_UsageStatisticsConfiguration;
    }
}
