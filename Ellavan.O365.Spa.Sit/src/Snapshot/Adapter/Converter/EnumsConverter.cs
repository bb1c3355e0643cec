/*
 * Maps enum values from the collection model onto their snapshot entity counterparts, and
 * classifies content objects into an SpoObjectType. Most methods are plain numeric casts, so they
 * rely on both enums sharing the same underlying values. A value with no named member on the
 * target side is passed through unchanged rather than rejected. Other converters in this folder
 * call these statics while building snapshot entities.
 */
using System;
using Ellavan.O365.Spa.Sit.Collect.ObjectModel;
using Ellavan.O365.Spa.Sit.Collect.PrincipalProcessor;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using PrincipalType = Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums.PrincipalType;
using WellKnownType = Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums.WellKnownType;
using DenyAddAndCustomizePages = Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums.DenyAddAndCustomizePages;
using LockStatus = Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums.LockStatus;
using SharingLinkType = Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums.SharingLinkType;

namespace Ellavan.O365.Spa.Sit.Snapshot.Adapter.Converter
{
    static class EnumsConverter
    {
        public static PrincipalType Convert(Collect.PrincipalProcessor.PrincipalType input)
        {
            return (PrincipalType) input;
        }
        
        public static WellKnownType Convert(Collect.PrincipalProcessor.WellKnownType input)
        {
            return (WellKnownType) input;
        }
        
        public static SiteCollectionType Convert(SiteType input)
        {
            return (SiteCollectionType) input;
        }
        
        public static SharingCapabilities Convert(SharingCapability input)
        {
            return (SharingCapabilities) input;
        }
        
        public static DenyAddAndCustomizePages Convert(Collect.ObjectModel.DenyAddAndCustomizePages input)
        {
            return (DenyAddAndCustomizePages) input;
        }
        
        public static LockStatus Convert(Collect.ObjectModel.LockStatus input)
        {
            return (LockStatus) input;
        }

        /// <summary>
        /// LevelConverter uses this for a permission level's mask. The cast keeps the underlying
        /// integer as it is, so the two enums' values must line up bit for bit.
        /// </summary>
        internal static Snapshot.Entity.Enums.Permissions Convert(RolePermissions input)
        {
            return (Snapshot.Entity.Enums.Permissions) input;
        }
        
        public static SpoObjectType Convert(SiteContentObject input)
        {
            // The order of classes is important here.
            //  Deriving class should be on top of class hierarchy

            if (input is Web)
            {
                return SpoObjectType.Site;
            }
            
            if (input is File)
            {
                return SpoObjectType.ListItemFile;
            }
            
            if (input is Folder)
            {
                return SpoObjectType.ListItemFolder;
            }
            
            if (input is List)
            {
                return SpoObjectType.List;
            }
            
            if (input is ListItem)
            {
                return SpoObjectType.ListItem;
            }

            // Any other subtype reaches this throw, and so does a null input, since every is test
            // fails for null. For null, GetType throws NullReferenceException before the
            // ArgumentException is built.
            throw new ArgumentException($"{input.GetType()} content object type is unsupported.");
        }

        public static SharingDomainRestrictionMode Convert(
            SharingDomainRestrictionModes input)
        {
            // The three named modes are mapped member by member, so they keep their meaning even
            // if the numeric values of the two enums differ. Any other value falls to the default
            // and is cast numerically.
            switch (input)
            {
                case SharingDomainRestrictionModes.None:
                    return SharingDomainRestrictionMode.None;
                case SharingDomainRestrictionModes.AllowList:
                    return SharingDomainRestrictionMode.AllowList;
                case SharingDomainRestrictionModes.BlockList:
                    return SharingDomainRestrictionMode.BlockList;
                default:
                    return (SharingDomainRestrictionMode) input;
            }
        }

        /// <summary>
        /// Takes a raw int, which SharingLinkConverter supplies from a link's LinkKind, and casts
        /// it with no range check. The caller then compares the result with the anonymous link
        /// kinds.
        /// </summary>
        public static SharingLinkType ConvertToSharingLinkType(int input)
        {
            return (SharingLinkType) input;
        }
    }
}
