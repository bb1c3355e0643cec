/*
 * Holds the audit archive settings: the archive path, two retention periods, a short-term archive
 * path and an optional custom account with its password. Every property is a plain field wrapper
 * with no validation, so any value, including a null path or a negative period, is stored as
 * given.
 */
using System.Security;

namespace Ellavan.AuditCoreHelpers.ConfigurationDataModel
{
    public class AuditArchiveSettings
	{
        private string path;
        
        private int retentionPeriodForAuditedData;
        
        private int retentionPeriodForSessions;

        private string shortRetnPeriodFolder;

        private bool useCustomAccount;

        private string account;

        /// <summary>
        /// The SecureString reference is stored as it is set, not copied.
        /// </summary>
        private SecureString password;

        public string Path
        {
            get
            {
                return this.path;
            }
            set
            {
                this.path = value;
            }
        }

        public int RetentionPeriodForAuditedData
        {
            get
            {
                return this.retentionPeriodForAuditedData;
            }
            set
            {
                this.retentionPeriodForAuditedData = value;
            }
        }

        public int RetentionPeriodForSessions
        {
            get
            {
                return this.retentionPeriodForSessions;
            }
            set
            {
                this.retentionPeriodForSessions = value;
            }
        }

        /// <summary>
        /// Backed by the shortRetnPeriodFolder field; the property and field names differ, but both
        /// hold the same value.
        /// </summary>
        public string ShortTermArchivePath
        {
            get
            {
                return this.shortRetnPeriodFolder;
            }
            set
            {
                this.shortRetnPeriodFolder = value;
            }
        }

        public bool UseCustomAccount
        {
            get
            {
                return this.useCustomAccount;
            }
            set
            {
                this.useCustomAccount = value;
            }
        }

        public string Account
        {
            get
            {
                return this.account;
            }
            set
            {
                this.account = value;
            }
        }

        public SecureString Password
        {
            get
            {
                return this.password;
            }
            set
            {
                this.password = value;
            }
        }
    }
}
