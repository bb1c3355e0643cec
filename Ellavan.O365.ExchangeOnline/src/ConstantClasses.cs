// Lost from the tree; written from their callers in this part. Names whose values stand nowhere in
// the tree are not recreated: each key stands as text (the decoder stand-in's rule).
namespace Ellavan.O365.ExchangeOnline
{
    internal static class AuditCoreResources
    {
        /// <summary>The certificate store the Exchange Online certificate is kept in (PsConnectionsCreator).</summary>
        internal const string CertificateStorageName = "CertificateStorageName";
    }

    internal static class PSConstants
    {
        internal static class PermissionsNames
        {
            /// <summary>The name of a permission on an object-specific right (MailboxPermissionsManager).</summary>
            internal const string OptionalGuid = "OptionalGuid";
        }
    }
}

namespace Ellavan.Common.AuditCore.ConfigurationDataModel
{
    /// <summary>
    /// Lost from the tree (no part holds this namespace); written from its caller in this part
    /// (PsConnectionsCreator), which finds its certificate by subject distinguished name: the prefix
    /// of that name, as 114's PsConnectionsCreator writes it ("CN=" + certificate name).
    /// </summary>
    internal static class DataSourceResources
    {
        internal const string ActiveDirectoryCertificateNameBase = "CN=";
    }
}
