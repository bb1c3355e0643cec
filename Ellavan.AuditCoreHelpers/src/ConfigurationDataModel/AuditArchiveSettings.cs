/*
 * Mutable archive settings: storage paths, separate retention periods for audited data and
 * sessions, and an optional custom account with a SecureString password.
 */
using System.Security;

namespace Ellavan.AuditCoreHelpers.ConfigurationDataModel
{
    public class AuditArchiveSettings
    {
        public string Path { get; set; }

        public int RetentionPeriodForAuditedData { get; set; }

        public int RetentionPeriodForSessions { get; set; }

        public string ShortTermArchivePath { get; set; }

        public bool UseCustomAccount { get; set; }

        public string Account { get; set; }

        public SecureString Password { get; set; }
    }
}
