// The other half of TenantObjectsConverter.SiteCollectionPropNames, lost from the tree: the property
// names the converter writes, each under its own name (as the half that is there does).
namespace Ellavan.O365.Spa.Sit.Upload.Importer.Farm
{
	internal partial class TenantObjectsConverter
	{
		internal static partial class SiteCollectionPropNames
		{
			public const string AadId = "AadId";
			public const string AadRoleId = "AadRoleId";
			public const string DomainFQDN = "DomainFQDN";
			public const string IsDynamicGroup = "IsDynamicGroup";
			public const string ODBSharingCapabilities = "ODBSharingCapabilities";
			public const string Permissions = "Permissions";
			public const string PermissionsValueName = "PermissionsValueName";
			public const string PrincipalName = "PrincipalName";
			public const string PrincipalSid = "PrincipalSid";
			public const string SharePointOnlineId = "SharePointOnlineId";
			public const string SharedToGroups = "SharedToGroups";
			public const string SharedToUsers = "SharedToUsers";
			public const string ShowAllUsersClaim = "ShowAllUsersClaim";
			public const string ShowEveryoneClaim = "ShowEveryoneClaim";
			public const string Type = "Type";
			public const string Url = "Url";
			public const string WellKnownType = "WellKnownType";
		}
	}
}
