/*
 * Domain restriction modes for sharing, numbered like the package enum named below: none, allow
 * list or block list.
 */
namespace Ellavan.O365.Spa.Sit.Collect.ObjectModel {
	//from 'Microsoft.Online.SharePoint.TenantManagement, Version=16.0.0.0' NuGet package:
	//Microsoft.Online.SharePoint.TenantAdministration.Enums.SharingDomainRestrictionModes
	public enum SharingDomainRestrictionModes {
	    None       = 0,
		AllowList  = 1,
		BlockList  = 2
	}
}
