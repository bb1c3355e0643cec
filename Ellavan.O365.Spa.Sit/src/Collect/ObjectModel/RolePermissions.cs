using System;

namespace Ellavan.O365.Spa.Sit.Collect.ObjectModel {
	[Flags]
	public enum RolePermissions : ulong {
		EmptyMask = 0UL, //0x0L
		ViewListItems = 1UL, //0x1L
		AddListItems = 2UL, //0x2L
		EditListItems = 4UL, //0x4L
		DeleteListItems = 8UL, //0x8L
		ApproveItems = 16UL, //0x10L
		OpenItems = 32UL, //0x20L
		ViewVersions = 64UL, //0x40L
		DeleteVersions = 128UL, //0x80L
		CancelCheckout = 256UL, //0x100L
		ManagePersonalViews = 512UL, //0x200L
		ManageLists = 2048UL, //0x800L
		ViewFormPages = 4096UL, //0x1000L
		AnonymousSearchAccessList = 8192UL, //0x2000L
		Open = 65536UL, //0x10000L
		ViewPages = 131072UL, //0x20000L
		AddAndCustomizePages = 262144UL, //0x40000L
		ApplyThemeAndBorder = 524288UL, //0x80000L
		ApplyStyleSheets = 1048576UL, //0x100000L
		ViewUsageData = 2097152UL, //0x200000L
		CreateSSCSite = 4194304UL, //0x400000L
		ManageSubwebs = 8388608UL, //0x800000L
		CreateGroups = 16777216UL, //0x1000000L
		ManagePermissions = 33554432UL, //0x2000000L
		BrowseDirectories = 67108864UL, //0x4000000L
		BrowseUserInfo = 134217728UL, //0x8000000L
		AddDelPrivateWebParts = 268435456UL, //0x10000000L
		UpdatePersonalWebParts = 536870912UL, //0x20000000L
		ManageWeb = 1073741824UL, //0x40000000L
		AnonymousSearchAccessWebLists = 2147483648UL, //0x80000000L
		UseClientIntegration = 68719476736UL, //0x1000000000L
		UseRemoteAPIs = 137438953472UL, //0x2000000000L
		ManageAlerts = 274877906944UL, //0x4000000000L
		CreateAlerts = 549755813888UL, //0x8000000000L
		EditMyUserInfo = 1099511627776UL, //0x10000000000L
		EnumeratePermissions = 4611686018427387904UL, //0x4000000000000000L
		/// <summary>
		/// FullMask sets every bit except the top one (0x7fff...). EnumeratePermissions
		/// (0x4000000000000000) is therefore already included.
		/// </summary>
		FullMask = 9223372036854775807UL, //0x7fffffffffffffffL
	}
}
