/*
 * Defines 64-bit permission flags in which each named right is one bit, so a stored value is
 * tested with bitwise AND or HasFlag. The named bits are 0-9, 11-13, 16-31, 36-40 and 62.
 * EmptyMask is zero, so HasFlag(EmptyMask) is true for any value.
 */
using System;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version0_PolluxBeta.Entity.Enums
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
        /// The shift is done on long because the int expression 1 &lt;&lt; 31 is negative and could
        /// not convert to ulong.
        /// </summary>
        AnonymousSearchAccessWebLists = 1L << 31,

        UseClientIntegration = 1L << 36,

        UseRemoteAPIs = 1L << 37,

        ManageAlerts = 1L << 38,

        CreateAlerts = 1L << 39,

        EditMyUserInfo = 1L << 40,

        EnumeratePermissions = 1L << 62,
        /// <summary>
        /// This equals long.MaxValue: bits 0-62 are set and bit 63 is clear, so every named right
        /// falls inside it.
        /// </summary>
        FullMask = 0x7fffffffffffffff
    }
}
