// Names DomainInfoUploader binds a domain's detail rows with, missing from the tree: the statement's
// parameter names and the stored property names (inferred from their class names).
namespace Ellavan.ADA.SitServiceWorkflow.SnapshotUploading
{
    internal static class SimpleSqlStatementOp
    {
        public const string DomainProperty = "DomainProperty";
        public const string DomainValue = "DomainValue";
    }

    internal static class DistinguishedNameProperty
    {
        public const string PropertyName = "DistinguishedName";
    }

    internal static class DomainFullyQualifiedNameProperty
    {
        public const string PropertyName = "DomainFullyQualifiedName";
    }

    internal static class DomainNetBiosNameProperty
    {
        public const string PropertyName = "DomainNetBiosName";
    }

    internal static class DomainSidProperty
    {
        public const string PropertyName = "DomainSid";
    }

    internal static class IsForestRootDomainProperty
    {
        public const string PropertyName = "IsForestRootDomain";
    }

    internal static class DomainUpnSuffixListProperty
    {
        public const string PropertyName = "DomainUpnSuffixList";
    }
}
