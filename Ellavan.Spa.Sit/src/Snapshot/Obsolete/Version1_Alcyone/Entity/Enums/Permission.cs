/*
 * Flag set of permission rights held in a 64-bit unsigned mask. Each named right is a single bit,
 * so a grant is the bitwise OR of its rights and a check is a bitwise AND; for example
 * ViewListItems | EditListItems is 0x5, and 0x5 & EditListItems is nonzero while 0x5 &
 * AddListItems is zero.
 */
using System;

namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.Enums
{
    /// <summary>
    /// Flags makes ToString print a combined mask as comma-separated names, so 0x3 prints as
    /// ViewListItems, AddListItems.
    /// </summary>
    [Flags]
    internal enum Permission : ulong
    {
        EmptyMask                   = 0x0000000000000000,
        ViewListItems               = 0x0000000000000001,
        AddListItems                = 0x0000000000000002,
        EditListItems               = 0x0000000000000004,
        DeleteListItems             = 0x0000000000000008,
        ApproveItems                = 0x0000000000000010,
        OpenItems                   = 0x0000000000000020,
        ViewVersions                = 0x0000000000000040,
        DeleteVersions              = 0x0000000000000080,
        CancelCheckout              = 0x0000000000000100,
        ManagePersonalViews         = 0x0000000000000200,
        ManageLists                 = 0x0000000000000800,
        ViewFormPages               = 0x0000000000001000,

        Open                        = 0x0000000000010000,
        ViewPages                   = 0x0000000000020000,
        /// <summary>
        /// Declared after Open, but bit 0x2000 sits between ViewFormPages and Open in numeric
        /// order.
        /// </summary>
        AnonymousSearchAccessList   = 0x0000000000002000,

        AddAndCustomizePages        = 0x0000000000040000,
        ApplyThemeAndBorder         = 0x0000000000080000,
        ApplyStyleSheets            = 0x0000000000100000,
        ViewUsageData               = 0x0000000000200000,
        CreateSSCSite               = 0x0000000000400000,
        ManageSubwebs               = 0x0000000000800000,
        CreateGroups                = 0x0000000001000000,
        ManagePermissions           = 0x0000000002000000,
        BrowseDirectories           = 0x0000000004000000,
        BrowseUserInfo              = 0x0000000008000000,
        AddDelPrivateWebParts       = 0x0000000010000000,
        UpdatePersonalWebParts      = 0x0000000020000000,
        ManageWeb                   = 0x0000000040000000,
        AnonymousSearchAccessWebLists = 0x0000000080000000,

        /// <summary>
        /// Bits 32 to 35 carry no named right; this group starts at bit 36.
        /// </summary>
        UseClientIntegration        = 0x0000001000000000,
        UseRemoteAPIs               = 0x0000002000000000,
        ManageAlerts                = 0x0000004000000000,
        CreateAlerts                = 0x0000008000000000,
        EditMyUserInfo              = 0x0000010000000000,
        
        EnumeratePermissions        = 0x4000000000000000,
        /// <summary>
        /// Sets every bit except bit 63, so it covers each named right, including
        /// EnumeratePermissions at bit 62, and the unnamed bits as well.
        /// </summary>
        FullMask                    = 0x7FFFFFFFFFFFFFFF,
    }
}
