/*
 * Defines the 64-bit permission flags kept in a snapshot. Each single right is exactly one bit,
 * and the role masks are ORs of those bits, so a stored value is tested with bitwise AND or
 * HasFlag. HasFlag(EmptyMask) is true for every value because the mask is zero. The named single
 * rights use bits 0-9, 11-13, 16-31, 36-40 and 62. Apart from bit 48 inside RestrictedViewMask, no
 * member sets any other bit, and no member sets bit 63.
 */
using System;

namespace Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums
{
    // https://learn.microsoft.com/en-us/openspecs/sharepoint_protocols/ms-wssf/82e70820-bfa0-4634-9578-86def90ada4c
    [Flags]
    enum Permissions : ulong
    {
        // Groups

        EmptyMask = 0,
        // List permissions
        ViewListItems = 1,
        AddListItems = 1 << 1,
        EditListItems = 1 << 2,
        DeleteListItems = 1 << 3,
        ApproveItems = 1 << 4,
        OpenItems = 1 << 5,
        ViewVersions = 1 << 6,
        DeleteVersions = 1 << 7,
        CancelCheckout = 1 << 8,
        ManagePersonalViews = 1 << 9,
        /// <summary>
        /// Bit 10 is skipped, so ManageLists is 0x800, not 0x400.
        /// </summary>
        ManageLists = 1 << 11,
        ViewFormPages = 1 << 12,
        AnonymousSearchAccessList = 1 << 13,

        // Site permissions
        Open = 1 << 16, //         OpenSite
        ViewPages = 1 << 17, //    ViewPage
        AddAndCustomizePages = 1 << 18,
        ApplyThemeAndBorder = 1 << 19,
        ApplyStyleSheets = 1 << 20,
        ViewUsageData = 1 << 21,
        CreateSSCSite = 1 << 22,
        ManageSubwebs = 1 << 23,
        CreateGroups = 1 << 24,
        ManagePermissions = 1 << 25, // BreakRoleInheritance  and RoleOverride
        BrowseDirectories = 1 << 26,
        BrowseUserInfo = 1 << 27,
        AddDelPrivateWebParts = 1 << 28, // AddAndCustomizeWebPartsSite et cetera
        UpdatePersonalWebParts = 1 << 29,
        ManageWeb = 1 << 30,
        /// <summary>
        /// From bit 31 upward the shift is done on long, because the int expression 1 &lt;&lt; 31
        /// is negative and could not convert to the ulong underlying type.
        /// </summary>
        AnonymousSearchAccessWebLists = 1L << 31,
        /// <summary>
        /// Bits 32 to 35 carry no named right, so this right starts at bit 36, which is
        /// 0x1000000000.
        /// </summary>
        UseClientIntegration = 1L << 36,
        UseRemoteAPIs = 1L << 37,
        ManageAlerts = 1L << 38,
        CreateAlerts = 1L << 39,
        EditMyUserInfo = 1L << 40,
        /// <summary>
        /// Bit 62 is the highest named right, so it still falls inside FullMask.
        /// </summary>
        EnumeratePermissions = 1L << 62,

        /// <summary>
        /// FullMask equals long.MaxValue, with bits 0-62 set and bit 63 clear. It also covers the
        /// unnamed bits, so (x &amp; FullMask) == x holds for any x without bit 63.
        /// </summary>
        FullMask = 0x7fffffffffffffff,

        // Masks for built-in role definitions
        DesignMask = ViewListItems | AddListItems | EditListItems |
                            DeleteListItems | ApproveItems | OpenItems |
                            ViewVersions | DeleteVersions | CancelCheckout |
                            ManagePersonalViews | ManageLists | ViewFormPages |
                            Open | ViewPages |
                            AddAndCustomizePages | ApplyThemeAndBorder | ApplyStyleSheets |
                            CreateSSCSite |
                            BrowseDirectories | BrowseUserInfo |
                            AddDelPrivateWebParts | UpdatePersonalWebParts |
                            UseClientIntegration | UseRemoteAPIs |
                            CreateAlerts | EditMyUserInfo,

        /// <summary>
        /// EditMask is DesignMask without ApproveItems, CancelCheckout, AddAndCustomizePages,
        /// ApplyThemeAndBorder and ApplyStyleSheets. None of the role masks here includes
        /// ManagePermissions, ManageWeb, ManageSubwebs, CreateGroups or EnumeratePermissions.
        /// </summary>
        EditMask = ViewListItems | AddListItems | EditListItems |
                            DeleteListItems | OpenItems |
                            ViewVersions | DeleteVersions |
                            ManagePersonalViews | ManageLists | ViewFormPages |
                            Open | ViewPages |
                            CreateSSCSite |
                            BrowseDirectories | BrowseUserInfo |
                            AddDelPrivateWebParts | UpdatePersonalWebParts |
                            UseClientIntegration | UseRemoteAPIs |
                            CreateAlerts | EditMyUserInfo,

        /// <summary>
        /// ContributeMask is EditMask with ManageLists removed and nothing added.
        /// </summary>
        ContributeMask = ViewListItems | AddListItems | EditListItems |
                            DeleteListItems | ViewVersions | DeleteVersions |
                            OpenItems | ManagePersonalViews | ViewFormPages |
                            Open | ViewPages |
                            CreateSSCSite |
                            BrowseDirectories | BrowseUserInfo |
                            AddDelPrivateWebParts | UpdatePersonalWebParts |
                            UseClientIntegration | UseRemoteAPIs |
                            CreateAlerts | EditMyUserInfo,

        /// <summary>
        /// ReadMask lies wholly within ContributeMask, so (ContributeMask &amp; ReadMask) ==
        /// ReadMask.
        /// </summary>
        ReadMask = ViewListItems | ViewFormPages |
                            OpenItems | ViewVersions |
                            Open | ViewPages |
                            CreateSSCSite | BrowseUserInfo |
                            UseClientIntegration | UseRemoteAPIs |
                            CreateAlerts,

        /// <summary>
        /// Worked value: 0x1000 | 0x10000 | 0x8000000 | 0x1000000000 | 0x2000000000 = 0x3008011000,
        /// and every one of these bits is also in ReadMask.
        /// </summary>
        LimitedAccessMask_Default = ViewFormPages | Open |
                            BrowseUserInfo | UseClientIntegration | UseRemoteAPIs,

        /// <summary>
        /// This is LimitedAccessMask_Default without ViewFormPages and UseRemoteAPIs, which gives
        /// 0x1008010000.
        /// </summary>
        LimitedAccessMask_LockDownMode = Open | BrowseUserInfo | UseClientIntegration,

        /// <summary>
        /// Bit 48 has no member of its own, so this mask is not a subset of ReadMask even though
        /// all its other bits are.
        /// </summary>
        RestrictedViewMask = ViewListItems | ViewFormPages |
                            Open | ViewPages |
                            BrowseUserInfo |
                            UseClientIntegration | UseRemoteAPIs |
                            (1UL << 48),

        /// <summary>
        /// Holds the same rights as RestrictedViewMask, but with OpenItems in place of bit 48, and
        /// lies wholly within ReadMask.
        /// </summary>
        SystemLimitedViewMask = ViewListItems | OpenItems | ViewFormPages |
                            BrowseUserInfo |
                            Open | ViewPages |
                            UseClientIntegration | UseRemoteAPIs,

        /// <summary>
        /// Adds AddListItems and EditListItems to SystemLimitedViewMask, so a value holding this
        /// mask also holds the view mask.
        /// </summary>
        SystemLimitedEditMask = SystemLimitedViewMask |
                            AddListItems |
                            EditListItems,

        /// <summary>
        /// Adds only DeleteListItems to the view mask, so neither this mask nor
        /// SystemLimitedEditMask contains the other.
        /// </summary>
        SystemLimitedRemoveMask = SystemLimitedViewMask |
                            DeleteListItems,

        // Lost members, named by ObjectClusterBuilderFilterDecorator (the effective rights on a
        // read-only site collection, and on any other): the read role and full control.
        View = ReadMask,
        /// <summary>
        /// View and FullControl share their values with ReadMask and FullMask, so Enum.ToString or
        /// GetName on such a value may return either name.
        /// </summary>
        FullControl = FullMask,
    }
}
