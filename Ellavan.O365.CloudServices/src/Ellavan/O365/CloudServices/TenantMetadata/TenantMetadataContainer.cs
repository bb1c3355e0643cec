namespace Ellavan.O365.CloudServices.TenantMetadata
{
    /// <summary>
    /// Missing from the tree; written from its callers (TenantMetadataStorage and the O365
    /// collectors): the tenant's metadata file, Metadata.xml, kept by TenantMetadataStorage.
    /// </summary>
    public class TenantMetadataContainer
    {
        /// <summary>The tenant name the collectors store after logging on.</summary>
        public string OrganizationalUnit { get; set; }
    }

    /// <summary>
    /// Missing from the tree; written from TenantMetadataStorage.Read: the older form of the same
    /// file, read only when the file does not load as a TenantMetadataContainer.
    /// </summary>
    public class DomainMetadataContainer
    {
        public string OrganizationalUnit { get; set; }
    }
}
