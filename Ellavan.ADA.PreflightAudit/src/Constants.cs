// Ellavan.ADA.PreflightAudit.Constants and ADVANCED_POLICIES, written from their caller (AccessControlListConverter):
// the naming-context types (the names of the audit configuration nodes) and the setting names of an audit entry.
// Their text is not in the tree: the names come from the code (InheritanceType is the name GetSaclCommandHandler
// maps and excludes; an access-mask setting is the part followed by the mask number); the apply markers hold
// their own name as text.
namespace Ellavan.ADA.PreflightAudit
{
    internal static class Constants
    {
        internal const string TypeDomain = "Domain";
        internal const string TypeDomainDns = "DomainDNS";
        internal const string TypeConfiguration = "Configuration";
        internal const string TypeConfigurationDns = "ConfigurationDNS";
        internal const string TypeSchema = "Schema";

        internal const string PrincipalPropertyName = "Principal";
        internal const string SidPropertyName = "Sid";
        internal const string AuditFlagsPropertyName = "AuditFlags";
        internal const string InheritanceTypePropertyName = "InheritanceType";
        internal const string AccessMaskPropertyRegPart = "AccessMask";
    }

    internal static class ADVANCED_POLICIES
    {
        internal const string INCLUDE_SACL_APPLY = "INCLUDE_SACL_APPLY";
        internal const string INCLUDE_SACL_NOAPPLY = "INCLUDE_SACL_NOAPPLY";
    }
}
