/*
 * Turns SharePoint Online snapshot entities into ConfRep object values, each with a property list
 * for upload. Those entities are placeholder site collections with an unknown parent, sites,
 * lists, list items, files, folders, security groups, virtual groups, sharing links and invitees.
 * Every object conversion starts from the base object that ConfObjectConverter.MakeConfObject
 * builds from the site collection id and long-path flag held by the instance. It then fills in the
 * name, path, object type, computer name and sometimes a fresh GUID. A private companion method
 * builds each property list, and every list except the metrics list starts with the transaction
 * id. The instance keeps only its two constructor values, so one converter can serve every object
 * of the same site collection in any order.
 */
using Ellavan.Common.SitLib.Upload.DataBase.ConfRep;
using Ellavan.Common.SitLib.Upload.Importer.Farm;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using System;
using System.Collections.Generic;

namespace Ellavan.O365.Spa.Sit.Upload.Importer.Farm
{
    internal class SiteCollectionConverter
    {
        /// <summary>
        /// Passed to MakeConfObject by every object conversion, so every object this instance
        /// produces is built from the same site collection id.
        /// </summary>
        private readonly string _siteCollectionId;
        private readonly bool _useLongPath;

        public SiteCollectionConverter(string siteCollectionId, bool useLongPath)
        {
            _siteCollectionId = siteCollectionId;
            _useLongPath = useLongPath;
        }

        /// <summary>
        /// Builds the record for a site collection whose parent is unknown. Name and path are
        /// cleared explicitly after MakeConfObject, and the counts and the site collection
        /// transaction id travel only as properties.
        /// </summary>
        public ConfRepObjectValue2 ConvertUnknownParentToConfObject(int itemCount, int siteCollectionCount, int scTransId, string computer)
        {
            var baseConfObject = ConfObjectConverter.MakeConfObject(_siteCollectionId, _useLongPath);
            baseConfObject.ObjectName = null;
            baseConfObject.ObjectPath = null;
            baseConfObject.ObjectType = ConfRepObjectTypes.SpoSiteCollection;
            baseConfObject.ComputerName = computer;
            var confObject = new ConfRepObjectValue2(baseConfObject, GetUnknownParentProperties(itemCount, siteCollectionCount, scTransId));
            return confObject;
        }

        /// <summary>
        /// Always returns three properties in a fixed order: transaction id, site collection count,
        /// then item count. Each value is formatted by PropFormatter.IntegerToDecimalString.
        /// </summary>
        private IList<IConfRepObjectPropertyValue> GetUnknownParentProperties(int itemCount, int siteCollectionCount, int scTransId)
        {
            var props = new List<IConfRepObjectPropertyValue>();

            props.Add(ConfObjectConverter.MakePropertyValue(ConfRepPropertyNames.TransactionId, PropFormatter.IntegerToDecimalString(scTransId)));
            props.Add(ConfObjectConverter.MakePropertyValue(EllavanPropertyNames.SiteCollectionCount, PropFormatter.IntegerToDecimalString(siteCollectionCount)));
            props.Add(ConfObjectConverter.MakePropertyValue(EllavanPropertyNames.ItemCount, PropFormatter.IntegerToDecimalString(itemCount)));

            return props;
        }

        /// <summary>
        /// Maps a site, list, list item, file or folder to its ConfRep type. Any other
        /// SpoObjectType throws ArgumentOutOfRangeException before an object is returned.
        /// </summary>
        public ConfRepObjectValue2 ConvertToConfObject(SpoObject obj, string computer, bool isGroup, int transactionId, string scId)
        {
            var confObject = ConfObjectConverter.MakeConfObject(_siteCollectionId, _useLongPath);

            confObject.ObjectName = obj.Name;
            confObject.ObjectPath = obj.Url;
            switch (obj.Type)
            {
                case SpoObjectType.Site:
                    confObject.ObjectType = ConfRepObjectTypes.SpoSite;
                    break;
                case SpoObjectType.ListItemFile:
                    confObject.ObjectType = ConfRepObjectTypes.SpoFile;
                    break;
                case SpoObjectType.ListItemFolder:
                    confObject.ObjectType = ConfRepObjectTypes.SpoFolder;
                    break;
                case SpoObjectType.List:
                    confObject.ObjectType = ConfRepObjectTypes.SpoList;
                    break;
                case SpoObjectType.ListItem:
                    confObject.ObjectType = ConfRepObjectTypes.SpoListItem;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("unknown object type", obj.Type, null);
            }
            // Here ComputerName is taken from scId, whereas the other conversions take it from
            // their computer argument.
            confObject.ComputerName = scId;

            // Group objects get a new random GUID on each call, so converting the same object
            // twice gives two different ObjectGUID values. Non-group objects keep whatever
            // MakeConfObject set.
            if (isGroup)
                confObject.ObjectGUID = Guid.NewGuid().ToString();

            Guid tenantObjectId;
            // A SharePointOnlineId that parses as a GUID is passed on as the tenant object id. A
            // null, empty or non-GUID value does not fail; it falls through to the constructor
            // without that id.
            if (Guid.TryParse(obj.SharePointOnlineId, out tenantObjectId))
                return new ConfRepObjectValue2(confObject, GetProperties(obj, transactionId), tenantObjectId);

            return new ConfRepObjectValue2(confObject, GetProperties(obj, transactionId));
        }

        /// <summary>
        /// Writes only the transaction id; nothing is read from the SpoObject itself.
        /// </summary>
        private IList<IConfRepObjectPropertyValue> GetProperties(SpoObject obj, int transactionId)
        {
            var props = new List<IConfRepObjectPropertyValue>();

            props.Add(ConfObjectConverter.MakePropertyValue(ConfRepPropertyNames.TransactionId, PropFormatter.IntegerToDecimalString(transactionId)));

            return props;
        }

        /// <summary>
        /// Security groups get no path and always a fresh GUID, so their identity in the output
        /// does not come from any SharePoint id on the group.
        /// </summary>
        public ConfRepObjectValue2 ConvertToConfObject(SpoGroup group, int transactionId, string computer)
        {
            var confObject = ConfObjectConverter.MakeConfObject(_siteCollectionId, _useLongPath);

            confObject.ObjectName = group.Title;
            confObject.ObjectPath = null;
            confObject.ObjectType = ConfRepObjectTypes.SpoSecurityGroup;
            confObject.ObjectGUID = Guid.NewGuid().ToString();
            confObject.ComputerName = computer;

            return new ConfRepObjectValue2(confObject, GetProperties(group, transactionId));
        }

        private IList<IConfRepObjectPropertyValue> GetProperties(SpoGroup group, int transactionId)
        {
            var props = new List<IConfRepObjectPropertyValue>();

            props.Add(ConfObjectConverter.MakePropertyValue(ConfRepPropertyNames.TransactionId, PropFormatter.IntegerToDecimalString(transactionId)));

            return props;
        }

        /// <summary>
        /// Virtual groups have no SharePoint object behind them; the caller supplies the name and
        /// type, and the GUID is new on every call.
        /// </summary>
        public ConfRepObjectValue2 ConvertToVirtualGroupConfObject(VirtualGroupType groupType, string groupName, int transactionId, string computer)
        {
            var confObject = ConfObjectConverter.MakeConfObject(_siteCollectionId, _useLongPath);

            confObject.ObjectName = groupName;
            confObject.ObjectPath = null;
            confObject.ObjectType = ConfRepObjectTypes.SpoVirtualGroup;
            confObject.ObjectGUID = Guid.NewGuid().ToString();
            confObject.ComputerName = computer;

            return new ConfRepObjectValue2(confObject, GetVirtualGroupProperties(groupType, transactionId));
        }

        private IList<IConfRepObjectPropertyValue> GetVirtualGroupProperties(VirtualGroupType groupType, int transactionId)
        {
            var props = new List<IConfRepObjectPropertyValue>();

            props.Add(ConfObjectConverter.MakePropertyValue(ConfRepPropertyNames.TransactionId, PropFormatter.IntegerToDecimalString(transactionId)));
            // The enum is stored as its underlying integer, so renumbering VirtualGroupType
            // changes the value written for the same group type.
            props.Add(ConfObjectConverter.MakePropertyValue(EllavanPropertyNames.VirtualGroupType, PropFormatter.IntegerToDecimalString((int)groupType)));

            return props;
        }

        /// <summary>
        /// The object type comes from link.Type alone, except for Flexible links. The recipients
        /// and creator details only reach the property list.
        /// </summary>
        public ConfRepObjectValue2 ConvertToConfObject(SharingLink link, int? recipientsCount, string recipients, int? createdById, string createdByName, bool? trackable, int transactionId, string computer)
        {
            var confObject = ConfObjectConverter.MakeConfObject(_siteCollectionId, _useLongPath);

            confObject.ObjectName = null;
            confObject.ObjectPath = null;

            switch (link.Type)
            {
                case SharingLinkType.AnonymousEdit:
                    confObject.ObjectType = ConfRepObjectTypes.SpoSharingAnonymousEdit;
                    break;
                case SharingLinkType.AnonymousView:
                    confObject.ObjectType = ConfRepObjectTypes.SpoSharingAnonymousView;
                    break;
                case SharingLinkType.OrganizationEdit:
                    confObject.ObjectType = ConfRepObjectTypes.SpoSharingOrganizationEdit;
                    break;
                case SharingLinkType.OrganizationView:
                    confObject.ObjectType = ConfRepObjectTypes.SpoSharingOrganizationView;
                    break;
                case SharingLinkType.Flexible:
                    // For Flexible links only, TenantImporter.IsAnonymousAccess decides from the
                    // type and trackable whether the link is recorded as anonymous flexible or as
                    // plain flexible.
                    if (TenantImporter.IsAnonymousAccess(link.Type, trackable))
                        confObject.ObjectType = ConfRepObjectTypes.SpoSharingAnonymousFlexible;
                    else
                        confObject.ObjectType = ConfRepObjectTypes.SpoSharingFlexible;
                    break;
                default:
                    // Any link type not listed, including one added to the enum later, throws
                    // instead of producing an untyped object.
                    throw new ArgumentOutOfRangeException("unknown sharing link type", link.Type, null);
            }

            confObject.ObjectGUID = Guid.NewGuid().ToString();
            confObject.ComputerName = computer;

            return new ConfRepObjectValue2(confObject, GetProperties(link, recipientsCount, recipients, createdById, createdByName, transactionId));
        }

        /// <summary>
        /// After the transaction id, each optional value is added only when present. A null count,
        /// id, name or expiration leaves that property out entirely, while an empty string is still
        /// written.
        /// </summary>
        private IList<IConfRepObjectPropertyValue> GetProperties(SharingLink link, int? recipientsCount, string recipients, 
            int? createdById, string createdByName, int transactionId)
        {
            var props = new List<IConfRepObjectPropertyValue>();

            props.Add(ConfObjectConverter.MakePropertyValue(ConfRepPropertyNames.TransactionId, PropFormatter.IntegerToDecimalString(transactionId)));

            if (createdById.HasValue)
                props.Add(ConfObjectConverter.MakePropertyValue(EllavanPropertyNames.SharingLinkCreatedById, PropFormatter.IntegerToDecimalString(createdById.Value)));

            if (createdByName != null)
                props.Add(ConfObjectConverter.MakePropertyValue(EllavanPropertyNames.SharingLinkCreatedByName, createdByName));

            if (recipientsCount.HasValue)
                props.Add(ConfObjectConverter.MakePropertyValue(EllavanPropertyNames.SharingLinkRecipientsCount, PropFormatter.IntegerToDecimalString(recipientsCount.Value)));

            if (recipients != null)
                props.Add(ConfObjectConverter.MakePropertyValue(EllavanPropertyNames.SharingLinkRecipients, recipients));

            // The expiration is converted to UTC before taking Ticks, so a local and a UTC value
            // for the same instant store the same number. ToUniversalTime treats a DateTime of
            // kind Unspecified as local. Ticks count from year 1 and are never negative, so the
            // ulong cast keeps the value.
            if (link.ExpirationDateTime.HasValue)
                props.Add(ConfObjectConverter.MakePropertyValue(EllavanPropertyNames.SharingLinkExpirationUtcTicks, PropFormatter.IntegerToDecimalString((ulong)link.ExpirationDateTime.Value.ToUniversalTime().Ticks)));
            
            return props;
        }

        /// <summary>
        /// Builds the record for a sharing invitee. The email becomes the object name and the
        /// company name becomes a property.
        /// </summary>
        public ConfRepObjectValue2 ConvertToInviteeConfObject(string email, string companyName, int transactionId, string computer)
        {
            var confObject = ConfObjectConverter.MakeConfObject(_siteCollectionId, _useLongPath);

            // A null or empty email leaves ObjectName as MakeConfObject produced it instead of
            // overwriting it.
            if(!string.IsNullOrEmpty(email))
                confObject.ObjectName = email;

            confObject.ObjectPath = null;
            confObject.ObjectType = ConfRepObjectTypes.SpoSharingInvitee;
            confObject.ObjectGUID = Guid.NewGuid().ToString();
            confObject.ComputerName = computer;

            return new ConfRepObjectValue2(confObject, GetInviteeProperties(companyName, transactionId));
        }

        private IList<IConfRepObjectPropertyValue> GetInviteeProperties(string companyName, int transactionId)
        {
            var props = new List<IConfRepObjectPropertyValue>();

            props.Add(ConfObjectConverter.MakePropertyValue(ConfRepPropertyNames.TransactionId, PropFormatter.IntegerToDecimalString(transactionId)));

            // A null company name skips CompanyName, but an empty string is still stored.
            if (companyName != null)
                props.Add(ConfObjectConverter.MakePropertyValue(ConfRepPropertyNames.CompanyName, companyName));

            return props;
        }

        /// <summary>
        /// Returns only a property list, with no object and no transaction id. All five values are
        /// formatted exactly as given, so the Mb in the storage property names is not checked or
        /// converted here.
        /// </summary>
        public IList<IConfRepObjectPropertyValue> ConvertSiteCollectionMetrics(int storageQuota, int storageUsed, int subSiteCount, int primaryAdminCount, int secondaryAdminCount)
        {
            var props = new List<IConfRepObjectPropertyValue>();

            props.Add(ConfObjectConverter.MakePropertyValue(EllavanPropertyNames.SiteCollectionStorageQuotaMb, PropFormatter.IntegerToDecimalString(storageQuota)));
            props.Add(ConfObjectConverter.MakePropertyValue(EllavanPropertyNames.SiteCollectionStorageUsedMb, PropFormatter.IntegerToDecimalString(storageUsed)));
            props.Add(ConfObjectConverter.MakePropertyValue(EllavanPropertyNames.SiteCollectionSubSiteCount, PropFormatter.IntegerToDecimalString(subSiteCount)));

            props.Add(ConfObjectConverter.MakePropertyValue(EllavanPropertyNames.SiteCollectionPrimaryAdminCount, PropFormatter.IntegerToDecimalString(primaryAdminCount)));
            props.Add(ConfObjectConverter.MakePropertyValue(EllavanPropertyNames.SiteCollectionSecondaryAdminCount, PropFormatter.IntegerToDecimalString(secondaryAdminCount)));

            return props;
        }
    }
}
