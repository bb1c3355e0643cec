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

    /// <summary>
    /// The audited systems the manager serves; ToString gives the audited system's id, a GUID: the
    /// store's AuditedSystems\{id} nodes and the licence (LicenseInfoProvider parses it as a Guid) are
    /// keyed by it. SQL Server's is the one 160's ScopeItemsHelper maps to its "sqlservers" items.
    /// </summary>
    internal sealed class AuditedSystemDeclaration
    {
        public static readonly AuditedSystemDeclaration Sqla = new AuditedSystemDeclaration("{D8C709F1-5675-45B8-9CA9-79FFFFF603D6}");

        private readonly string id;

        private AuditedSystemDeclaration(string id) => this.id = id;

        public override string ToString() => this.id;
    }
}
