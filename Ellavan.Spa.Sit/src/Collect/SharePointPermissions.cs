/*
 * Permission rights as a ulong flag set where each named value is one bit, so rights combine with
 * | and are tested with &. Not every bit has a name; 0x400 and 0x2000, for example, have none
 * here.
 */
using System;

namespace Ellavan.Spa.Sit.Collect
{
    [Flags]
    public enum SharePointPermissions : ulong
    {
        /// <summary>
        /// A mask of 0 holds no right, so any &amp; test against EmptyMask yields 0.
        /// </summary>
        EmptyMask = 0,
        ViewListItems = 0x1,
        AddListItems = 0x2,
        EditListItems = 0x4,
        DeleteListItems = 0x8,
        ApproveItems = 0x10,
        OpenItems = 0x20,
        ViewVersions = 0x40,
        DeleteVersions = 0x80,
        CancelCheckout = 0x100,
        ManagePersonalViews = 0x200,
        ManageLists = 0x800,
        ViewFormPages = 0x1000,
        Open = 0x10000,
        ViewPages = 0x20000,
        AddAndCustomizePages = 0x40000,
        ApplyThemeAndBorder = 0x80000,
        ApplyStyleSheets = 0x100000,
        ViewUsageData = 0x200000,
        CreateSSCSite = 0x400000,
        ManageSubwebs = 0x800000,
        CreateGroups = 0x1000000,
        ManagePermissions = 0x2000000,
        BrowseDirectories = 0x4000000,
        BrowseUserInfo = 0x8000000,
        AddDelPrivateWebParts = 0x10000000,
        UpdatePersonalWebParts = 0x20000000,
        ManageWeb = 0x40000000,
        UseClientIntegration = 0x1000000000,
        UseRemoteAPIs = 0x2000000000,
        ManageAlerts = 0x4000000000,
        CreateAlerts = 0x8000000000,
        EditMyUserInfo = 0x10000000000,
        EnumeratePermissions = 0x4000000000000000,
        /// <summary>
        /// Sets bits 0 through 62, named and unnamed alike, but leaves bit 63 clear; for example
        /// FullMask &amp; ManageWeb gives ManageWeb (0x40000000).
        /// </summary>
        FullMask = 0x7fffffffffffffff,
    }
}
