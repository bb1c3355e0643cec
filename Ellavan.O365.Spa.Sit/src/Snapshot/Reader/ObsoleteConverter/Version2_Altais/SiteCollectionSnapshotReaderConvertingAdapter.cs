/*
 * Exposes site-collection snapshot data from a reader in the Obsolete.Version2_Altais namespace
 * through the current ISiteCollectionReader interface. Each Get method takes the wrapped reader's
 * sequence and maps it with a lazy Select, handing each record to an EntityConverter overload
 * chosen by the record's type. EnumsConverter turns collected-model enum values into entity enums,
 * mostly by casting the underlying number. Metrics do not come from the wrapped reader but from a
 * fixed constant. Because Select is deferred, conversion runs only while a caller enumerates, and
 * each fresh enumeration converts again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Reader;
using Ellavan.Spa.Common;
using PrincipalType = Ellavan.O365.Spa.Sit.Collect.PrincipalProcessor.PrincipalType;
using SiteType = Ellavan.O365.Spa.Sit.Collect.ObjectModel.SiteType;
using WellKnownType = Ellavan.O365.Spa.Sit.Collect.PrincipalProcessor.WellKnownType;
using Folder = Ellavan.O365.Spa.Sit.Collect.ObjectModel.Folder;
using List = Ellavan.O365.Spa.Sit.Collect.ObjectModel.List;
using ListItem = Ellavan.O365.Spa.Sit.Collect.ObjectModel.ListItem;
using Web = Ellavan.O365.Spa.Sit.Collect.ObjectModel.Web;
using File = Ellavan.O365.Spa.Sit.Collect.ObjectModel.File;
using SiteContentObject = Ellavan.O365.Spa.Sit.Collect.ObjectModel.SiteContentObject;
namespace Ellavan.O365.Spa.Sit.Snapshot.Reader.ObsoleteConverter.Version2_Altais
{
    /// <summary>
    /// Most methods here cast by underlying numeric value with no range check, so a source value
    /// with no matching target member comes through as an unnamed number: a source value of 7 with
    /// no target member 7 yields (TargetEnum)7.
    /// </summary>
    internal static class EnumsConverter
    {
        public static Entity.Enums.PrincipalType Convert(PrincipalType value)
        {
            return (Entity.Enums.PrincipalType)value;
        }

        public static Entity.Enums.WellKnownType Convert(WellKnownType value)
        {
            return (Entity.Enums.WellKnownType)value;
        }

        public static Entity.Enums.SiteCollectionType Convert(SiteType value)
        {
            return (Entity.Enums.SiteCollectionType)value;
        }

        public static Entity.Enums.SharingCapabilities Convert(Collect.ObjectModel.SharingCapability value)
        {
            return (Entity.Enums.SharingCapabilities)value;
        }

        public static Entity.Enums.DenyAddAndCustomizePages Convert(Collect.ObjectModel.DenyAddAndCustomizePages value)
        {
            return (Entity.Enums.DenyAddAndCustomizePages)value;
        }

        public static Entity.Enums.LockStatus Convert(Collect.ObjectModel.LockStatus value)
        {
            return (Entity.Enums.LockStatus)value;
        }

        /// <summary>
        /// The cast keeps the whole underlying value, so any combined flag bits carry over
        /// unchanged.
        /// </summary>
        internal static Entity.Enums.Permissions Convert(Collect.ObjectModel.RolePermissions value)
        {
            return (Entity.Enums.Permissions)value;
        }

        /// <summary>
        /// The checks run in this order and the first match wins, so if one DTO type derives from
        /// another type tested later, it maps to the earlier branch. A null value matches none of
        /// them, and value.GetType() then throws NullReferenceException instead of the
        /// ArgumentException.
        /// </summary>
        public static Entity.Enums.SpoObjectType Convert(SiteContentObject value)
        {
            if (value is Web)
            {
                return Entity.Enums.SpoObjectType.Site;
            }
            if (value is File)
            {
                return Entity.Enums.SpoObjectType.ListItemFile;
            }
            if (value is Folder)
            {
                return Entity.Enums.SpoObjectType.ListItemFolder;
            }
            if (value is List)
            {
                return Entity.Enums.SpoObjectType.List;
            }
            if (value is ListItem)
            {
                return Entity.Enums.SpoObjectType.ListItem;
            }
            throw new ArgumentException($"Not supported DTO type: {value.GetType()}");
        }

        public static Entity.Enums.SharingDomainRestrictionMode Convert(Collect.ObjectModel.SharingDomainRestrictionModes value)
        {
            // The three named members map by name, so they stay correct even if the two enums
            // number them differently.
            switch (value)
            {
                case Collect.ObjectModel.SharingDomainRestrictionModes.None:
                    return Entity.Enums.SharingDomainRestrictionMode.None;
                case Collect.ObjectModel.SharingDomainRestrictionModes.AllowList:
                    return Entity.Enums.SharingDomainRestrictionMode.AllowList;
                case Collect.ObjectModel.SharingDomainRestrictionModes.BlockList:
                    return Entity.Enums.SharingDomainRestrictionMode.BlockList;
                default:
                    // Any other value falls back to a numeric cast and keeps its number.
                    return (Entity.Enums.SharingDomainRestrictionMode)value;
            }
        }

        /// <summary>
        /// Takes a raw int rather than an enum and casts it unchecked: an int of 5 yields
        /// (SharingLinkType)5 whether or not a member 5 exists.
        /// </summary>
        public static Entity.Enums.SharingLinkType ConvertToSharingLinkType(int value)
        {
            return (Entity.Enums.SharingLinkType)value;
        }
    }

    /// <summary>
    /// Every method except GetMetrics reads from _reader, and only the methods returning entities
    /// also go through _converter.
    /// </summary>
    internal class SiteCollectionSnapshotReaderConvertingAdapter : ISiteCollectionReader
    {
        private readonly Obsolete.Version2_Altais.Reader.ISiteCollectionReader _reader;
        private readonly EntityConverter _converter;

        public SiteCollectionSnapshotReaderConvertingAdapter(Obsolete.Version2_Altais.Reader.ISiteCollectionReader reader, EntityConverter converter)
        {
            // Checking both dependencies here means a null argument fails at construction rather
            // than later, during the first enumeration of a returned sequence.
            Throw.IfNull(reader, nameof(reader));
            Throw.IfNull(converter, nameof(converter));
            _reader = reader;
            _converter = converter;
        }

        public Entity.SiteCollection.SiteCollectionMetrics GetMetrics()
        {
            // The wrapped reader is never asked for metrics, so every adapter instance returns the
            // same constant object.
            return ObsoleteSnapshotConvertingConstants.SiteCollection.SiteCollectionMetrics;
        }

        public IEnumerable<int> GetAdministrators()
        {
            // Administrator ids are returned unchanged, with no conversion.
            return _reader.GetAdministrators();
        }

        public IEnumerable<Entity.SiteCollection.PrincipalPermission> GetPrincipalPermissions()
        {
            // Nothing is converted yet; each record goes through ConvertPrincipalPermission only
            // when the caller enumerates, so converter exceptions surface during iteration, not
            // here.
            return _reader.GetPrincipalPermissions().Select(ConvertPrincipalPermission);
        }

        public IEnumerable<Entity.SiteCollection.SpoGroupMembership> GetSpoGroupMemberships()
        {
            return _reader.GetSpoGroupMemberships().Select(ConvertSpoGroupMembership);
        }

        public IEnumerable<Entity.SiteCollection.SpoGroupPermission> GetSpoGroupPermissions()
        {
            // The method group _converter.Convert binds to the overload whose parameter matches
            // the wrapped reader's element type.
            return _reader.GetSpoGroupPermissions().Select(_converter.Convert);
        }

        public IEnumerable<Entity.SiteCollection.SpoGroup> GetSpoGroups()
        {
            return _reader.GetSpoGroups().Select(_converter.Convert);
        }

        public IEnumerable<Entity.SiteCollection.SpoObject> GetSpoObjects()
        {
            // Each SpoObject is converted as the caller reaches it, one item at a time.
            return _reader.GetSpoObjects().Select(_converter.Convert);
        }

        public IEnumerable<Entity.SiteCollection.ObjectsSubtreeInfo> GetSubtreeInfos()
        {
            return _reader.GetSubtreeInfos().Select(ConvertSubtreeInfo);
        }

        public IEnumerable<Entity.SiteCollection.EffectivePrincipalPermission> GetEffectivePrincipalPermissions()
        {
            return _reader.GetEffectivePrincipalPermissions().Select(ConvertEffectivePrincipalPermission);
        }

        /// <summary>
        /// Domain strings pass straight through, with no conversion or filtering.
        /// </summary>
        public IEnumerable<string> GetSharingDomainAllowList()
        {
            return _reader.GetSharingDomainAllowList();
        }

        /// <summary>
        /// Like the allow list, block-list domains pass through unchanged.
        /// </summary>
        public IEnumerable<string> GetSharingDomainBlockList()
        {
            return _reader.GetSharingDomainBlockList();
        }

        public IEnumerable<Entity.SiteCollection.SharingLink> GetSharingLinks()
        {
            return _reader.GetSharingLinks().Select(ConvertSharingLink);
        }

        public IEnumerable<Entity.SiteCollection.SharingLinkMembership> GetSharingLinkMemberships()
        {
            return _reader.GetSharingLinkMemberships().Select(ConvertSharingLinkMembership);
        }

        /// <summary>
        /// This private wrapper and the ones below each forward a single record to the matching
        /// EntityConverter overload, giving Select a method typed for that element.
        /// </summary>
        private Entity.SiteCollection.PrincipalPermission ConvertPrincipalPermission(Obsolete.Version2_Altais.Entity.SiteCollection.PrincipalPermission item)
        {
            return _converter.Convert(item);
        }

        private Entity.SiteCollection.SpoGroupMembership ConvertSpoGroupMembership(Obsolete.Version2_Altais.Entity.SiteCollection.SpoGroupMembership item)
        {
            return _converter.Convert(item);
        }

        private Entity.SiteCollection.ObjectsSubtreeInfo ConvertSubtreeInfo(Obsolete.Version2_Altais.Entity.SiteCollection.ObjectsSubtreeInfo item)
        {
            return _converter.Convert(item);
        }

        private Entity.SiteCollection.EffectivePrincipalPermission ConvertEffectivePrincipalPermission(Obsolete.Version2_Altais.Entity.SiteCollection.EffectivePrincipalPermission item)
        {
            return _converter.Convert(item);
        }

        private Entity.SiteCollection.SharingLink ConvertSharingLink(Obsolete.Version2_Altais.Entity.SiteCollection.SharingLink item)
        {
            return _converter.Convert(item);
        }

        private Entity.SiteCollection.SharingLinkMembership ConvertSharingLinkMembership(Obsolete.Version2_Altais.Entity.SiteCollection.SharingLinkMembership item)
        {
            return _converter.Convert(item);
        }
    }
}
