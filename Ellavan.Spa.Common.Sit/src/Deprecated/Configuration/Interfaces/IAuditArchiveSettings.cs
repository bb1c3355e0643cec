/*
 * Declares archive settings: a required database version, two retention periods held as integers,
 * two archive paths, and a custom account flag with an account name and a SecureString password.
 */
namespace Ellavan.Spa.Common.Sit.Deprecated.Configuration.Interfaces
{
    using System.Security;

    public interface IAuditArchiveSettings
    {
        int RequiredDatabaseVersion { get; }

        int RetentionPeriodForSessions { get; }

        int RetentionPeriodForAuditedData { get; }

        bool UseCustomAccount { get; }

        string Path { get; }

        string Account { get; }

        SecureString Password { get; }

        string ShortTermArchivePath { get; }
    }
}
