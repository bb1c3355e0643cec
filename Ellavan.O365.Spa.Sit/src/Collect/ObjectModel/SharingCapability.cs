/*
 * Tenant external sharing levels, numbered like the package enum named below, from 0 for Disabled
 * to 3 for existing external users only.
 */
namespace Ellavan.O365.Spa.Sit.Collect.ObjectModel {
	//from 'Microsoft.Online.SharePoint.TenantManagement, Version=16.0.0.0' NuGet package:
	//Microsoft.Online.SharePoint.TenantAdministration.Enums.SharingCapabilities
	public enum SharingCapability {
		Disabled                        = 0,
		ExternalUserSharingOnly         = 1,
		ExternalUserAndGuestSharing     = 2,
		ExistingExternalUserSharingOnly = 3
	}
}
