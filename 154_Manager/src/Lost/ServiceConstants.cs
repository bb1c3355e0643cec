// Written from its caller (SqlaSitManagerServiceFactory): the manager's constants, lost from
// Ellavan.SQLA.Sit.Manager. The operation types name the provider in the abort exception a failed
// read raises; the two files hold the SQL Server versions and the audits that cannot be read (one
// entry a line, read by OmitFileReader) and lie beside the assembly. Their names are the plainest
// form of the members' names.
namespace Ellavan.SQLA.Sit.Manager
{
    internal static class ServiceConstants
    {
        public static string ConfigurationOperationType() => "Configuration";

        public static string ZeroSessionOperationType() => "ZeroSession";

        public static string RemoteStorageContainerSessionOperationType() => "RemoteStorageContainerSession";

        public static string SqlServerVersionsFileName() => "SqlServerVersions.txt";

        public static string SqlServerUnreadableAuditFileName() => "SqlServerUnreadableAudit.txt";
    }

    /// <summary>The audited systems the manager serves; its id is the member's name.</summary>
    internal enum AuditedSystemDeclaration
    {
        Sqla
    }
}
