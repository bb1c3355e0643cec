/*
 * Combines an audit archive's retention period with global retention settings to yield retention
 * periods for the LTA and STA locations. The constructor derives MonthsToSave and both paths from
 * the archive. The two period properties are computed on every read from those values.
 */
using System;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.ADA.Common.Repository;

namespace Ellavan.ADA.Common.Settings
{
    public class CommonRetentionPolicySettings
    {
        private readonly AuditArchiveSettings auditArchive;

        private readonly RetentionSettings retentionSettings;

        public CommonRetentionPolicySettings(
            AuditArchiveSettings auditArchive,
            RetentionSettings retentionSettings)
        {
            this.auditArchive = auditArchive;
            this.retentionSettings = retentionSettings;

            MonthsToSave = auditArchive.RetentionPeriodForAuditedData;
            LtaPath = RepositoryHelper.ConstructLtaPath(auditArchive);
            StaPath = RepositoryHelper.ConstructStaPath(auditArchive);
            AuditArchive = auditArchive;
        }

        public int MonthsToSave { get; set; }

        public string LtaPath { get; set; }

        public string StaPath { get; set; }

        public AuditArchiveSettings AuditArchive { get; set; }

        /// <summary>
        /// A non-positive MonthsToSave yields 4; otherwise each month counts as 31, so 3 months
        /// gives 93.
        /// </summary>
        public int LtaRetentionPeriod
        {
            get
            {
                return MonthsToSave <= 0
                    ? 4
                    : MonthsToSave * 31;
            }
        }

        /// <summary>
        /// Reads the Path of the archive passed to the constructor, not the AuditArchive property.
        /// Only when that path is set and StaPath equals LtaPath, ignoring case, does the STA
        /// period follow the LTA one. Otherwise the global StaRetentionPeriod applies.
        /// </summary>
        public int StaRetentionPeriod
        {
            get
            {
                if (string.IsNullOrEmpty(auditArchive.Path))
                {
                    // use global setting
                    return retentionSettings.StaRetentionPeriod;
                }

                if (!StaPath.Equals(LtaPath, StringComparison.OrdinalIgnoreCase))
                {
                    // use global setting
                    return retentionSettings.StaRetentionPeriod;
                }

                return LtaRetentionPeriod;
            }
        }
    }
}
