// Written from their callers in this part: the constant tables the files name and the tree does not
// hold. The CSOM type names (ObjectName, CollectStrings.*PropertyName) are the ones Collector's
// DeserializeTypedObject switches on; the SharePoint content type, id and feature values are
// SharePoint's own; the record type and property names, the log labels and messages, whose values
// are in no file, stand in their plainest form (their own names, or a label from the name).
namespace Ellavan.O365.Spa.Sit
{
    internal static class ObjectName
    {
        public const string Website = "SP.Site";
        public const string Web = "SP.Web";
        public const string PrincipalInfo = "SP.User";
        public const string SpoList = "SP.ListCollection";
        public const string List = "SP.List";
        public const string ListItemsFull = "SP.ListItemCollection";
        public const string ListItem = "SP.ListItem";
    }

    internal static class Constants
    {
        /// <summary>CSOM writes a Guid as \/Guid(...)\/; the serializer gives it as /Guid(...)/.</summary>
        public const string GuidPrefix = "/Guid(";
        public const string GuidSuffix = ")/";
        public const string DashedGuidFormat = "D";
        public const string Slash = "/";
        public const string TargetUrlParameter = "taget_url";
        public const string Item = "Item";
        public const string Document = "Document";
        public const string Folder = "Folder";
        /// <summary>SharePoint's "Limited-access user permission lockdown mode" site feature.</summary>
        public const string protectLimitedAccessPermisionsFeatureId = "7c637b23-06c4-472d-9a9a-7c175762c5c4";
    }

    /// <summary>The separator of the product's (Windows) file paths, as the other path providers write them.</summary>
    internal static class PathHelper
    {
        public const string Slash = "\\";
    }

    internal static class LogMessages
    {
        public const string TemplateMethodParameterTypeNotValidError = "The template method's parameters are not of the expected count or type.";
    }

    internal static class CollectStrings
    {
        public const string TenantPropertyName = "Microsoft.Online.SharePoint.TenantAdministration.Tenant";
        public const string LabelSitesProperty = "Microsoft.Online.SharePoint.TenantAdministration.SPOSitePropertiesEnumerable";
        public const string SitePropertyName = "Microsoft.Online.SharePoint.TenantAdministration.SiteProperties";
        public const string TenantCollectorGetTenant = "Getting the tenant.";
        public const string TenantCollectorTenant = "Tenant";
        public const string TenantCollectorTenantInfo = "Tenant: ";
        public const string ParseTenant = "Parsing the reply of ";
        public const string LabelTenantCollectGetSites = "Getting the sites of tenant ";
        public const string LabelTenantSkipAdminSite = "The admin site is skipped.";
        public const string LabelTenantSitesInfoCount = "Tenant {0}: {1} sites.";
        public const string TenantCollectGetAdminSites = "Getting the admin site.";
        public const string LabelTenantInclude = "Included: {0} ({1}).";
        public const string LabelTenantOmit = "Omitted: {0} ({1}).";
        public const string LabelTenantOmitType = "Omitted by type: {0} ({1}).";
        public const string LabelTenantNotIncluded = "Not included: {0} ({1}).";
        public const string LabelTenantTeamSite = "Team site: {0}, team {1} ({2}), default channel: {3}.";
        public const string LabelTenantTeamOnly = "Only team sites are collected: ";
        public const string TenantCollectGetSharingDomainRestrictionsError = "Failed to get the sharing domain restrictions of ";
        public const string LabelTenantCollectGetSharingDomainRestrictionsWarn = "The sharing domain restrictions of {0} were not read: {1}";
        public const string LabelGetSiteProperty = "Site properties";
    }
}

namespace Ellavan.O365.Spa.Sit.Upload.Importer.Farm
{
    internal static class ConfRepObjectTypes
    {
        public const string SpoSiteCollection = "SpoSiteCollection";
        public const string SpoSite = "SpoSite";
        public const string SpoList = "SpoList";
        public const string SpoListItem = "SpoListItem";
        public const string SpoFile = "SpoFile";
        public const string SpoFolder = "SpoFolder";
        public const string SpoSecurityGroup = "SpoSecurityGroup";
        public const string SpoVirtualGroup = "SpoVirtualGroup";
        public const string SpoSharingInvitee = "SpoSharingInvitee";
        public const string SpoSharingAnonymousView = "SpoSharingAnonymousView";
        public const string SpoSharingAnonymousEdit = "SpoSharingAnonymousEdit";
        public const string SpoSharingAnonymousFlexible = "SpoSharingAnonymousFlexible";
        public const string SpoSharingOrganizationView = "SpoSharingOrganizationView";
        public const string SpoSharingOrganizationEdit = "SpoSharingOrganizationEdit";
        public const string SpoSharingFlexible = "SpoSharingFlexible";
    }

    internal static class ConfRepPropertyNames
    {
        public const string TransactionId = "TransactionId";
        public const string CompanyName = "CompanyName";
    }

    internal static class EllavanPropertyNames
    {
        public const string ItemCount = "ItemCount";
        public const string SiteCollectionCount = "SiteCollectionCount";
        public const string SiteCollectionStorageQuotaMb = "SiteCollectionStorageQuotaMb";
        public const string SiteCollectionStorageUsedMb = "SiteCollectionStorageUsedMb";
        public const string SiteCollectionSubSiteCount = "SiteCollectionSubSiteCount";
        public const string SiteCollectionPrimaryAdminCount = "SiteCollectionPrimaryAdminCount";
        public const string SiteCollectionSecondaryAdminCount = "SiteCollectionSecondaryAdminCount";
        public const string SharingLinkCreatedById = "SharingLinkCreatedById";
        public const string SharingLinkCreatedByName = "SharingLinkCreatedByName";
        public const string SharingLinkExpirationUtcTicks = "SharingLinkExpirationUtcTicks";
        public const string SharingLinkRecipients = "SharingLinkRecipients";
        public const string SharingLinkRecipientsCount = "SharingLinkRecipientsCount";
        public const string VirtualGroupType = "VirtualGroupType";
    }
}

namespace Ellavan.O365.Spa.Sit
{
    // The log and error texts the container tasks read (Collect, CollectAic, ClearSessions); their
    // string tables are not in the tree, so they stand in their plainest form.
    internal static class ResourceStrings
    {
        public const string SIT_COLLECT_TASK_LICENSE_EXPIRED_OR_UNAVAILABLE = "The license is expired or unavailable: the collection is skipped.";
        public const string SIT_COLLECTAIC_TASK_LICENSE_EXPIRED_OR_UNAVAILABLE = "The license is expired or unavailable: the access information collection is skipped.";
    }

    internal static class Messages
    {
        public const string SIT_COLLECTOR_SESSION_PROVIDER_ERROR = "The collector sessions could not be read.";
        public const string SIT_CONTAINER_CONFIGURATIONS_IS_NULL = "The container configurations are not available.";
    }
}
