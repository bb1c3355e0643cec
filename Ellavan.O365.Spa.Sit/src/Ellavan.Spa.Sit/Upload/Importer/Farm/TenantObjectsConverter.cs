/*
 * Turns tenant snapshot entities (the tenant, site collections, permission levels, principals and
 * virtual groups) into configuration-repository object values. Each converter method starts from a
 * base object built by ConfObjectConverter.MakeConfObject with the host name and flag stored in
 * the instance. It then sets name, path, type and TenantMetadataComputerName, and pairs the object
 * with a list of named properties built by a private helper. Principal references such as site
 * admins and sharing targets are looked up in a dictionary of PrincipalInfo and written as
 * repeated properties carrying each ObjectId; ids that are not found are logged and skipped. The
 * fields are readonly, so calls can come in any order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Metadata.W3cXsd2001;
using System.Text;
using Ellavan.Common.SitLib.Upload.DataBase.ConfRep;
using Ellavan.Common.SitLib.Upload.Importer.Farm;
using Ellavan.Common.SitLib.Utils;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.Spa.Common.Sit.Upload.Importer.Farm;


namespace Ellavan.O365.Spa.Sit.Upload.Importer.Farm
{
	internal partial class TenantObjectsConverter
	{
		/// <summary>
		/// Two public name constants share the same braced suffix and differ only by the
		/// INTERRUPTED segment, so each one must be changed together with the other.
		/// </summary>
		public const string AllTenantLevelObjects = "SPO_TENANT_LEVEL_{25A8E1A1-F3DB-4D64-85DC-238039AF1702}";
		public const string AllTenantLevelObjectsInterrupted = "SPO_TENANT_LEVEL_INTERRUPTED_{25A8E1A1-F3DB-4D64-85DC-238039AF1702}";
		internal const string VirtualGroupObjectType = "VirtualGroup";

		/// <summary>
		/// The host name and its flag are passed unchanged to MakeConfObject for every object this
		/// converter builds.
		/// </summary>
		private readonly string _hostName;
		private readonly bool _hostNameIsDeter;
		private readonly ITraceLogger _logger;

		public TenantObjectsConverter(string hostName, bool hostNameIsDeter, ITraceLogger logger)
		{
			_hostName = hostName;
			_hostNameIsDeter = hostNameIsDeter;
			_logger = logger;
		}

		/// <summary>
		/// A tenant object has a null name and uses the tenant URL as its path, so the URL is what
		/// tells tenant objects apart.
		/// </summary>
		public ConfRepObjectValue2 ConvertToConfObject(Tenant item)
		{
            var confObject = ConfObjectConverter.MakeConfObject(_hostName, _hostNameIsDeter);
            confObject.ObjectName = null;
            confObject.ObjectPath = item.Url;
            confObject.ObjectType = "Tenant";
            confObject.ComputerName = ConfObjectConverter.TenantMetadataComputerName;
            var objectValue = new ConfRepObjectValue2(confObject, MakeTenantProps(item));
            return objectValue;
		}

		private IList<IConfRepObjectPropertyValue> MakeTenantProps(Tenant tenant)
		{
            // The enum capabilities are cast to int and written as decimal strings, while the two
            // claim flags added below are written as bool text.
            var properties = new List<IConfRepObjectPropertyValue>
                {
                    ConfObjectConverter.MakePropertyValue(SiteCollectionPropNames.SharePointOnlineId, tenant.Id),
                    ConfObjectConverter.MakePropertyValue(SiteCollectionPropNames.Name, tenant.Name),
                    ConfObjectConverter.MakePropertyValue(
                        SiteCollectionPropNames.SharingCapabilities,
                        PropFormatter.IntegerToDecimalString((int) tenant.SharingCapabilities)),
                    ConfObjectConverter.MakePropertyValue(
                        SiteCollectionPropNames.ODBSharingCapabilities,
                        PropFormatter.IntegerToDecimalString((int) tenant.ODBSharingCapabilities))
                };

		    {
                // bool.ToString yields "True" or "False", so consumers of this property see those
                // exact strings rather than 1 or 0.
                var prop = ConfObjectConverter.MakePropertyValue(SiteCollectionPropNames.ShowAllUsersClaim, tenant.ShowAllUsersClaim.ToString());
                properties.Add(prop);
            }

            {
                var prop = ConfObjectConverter.MakePropertyValue(SiteCollectionPropNames.ShowEveryoneClaim, tenant.ShowEveryoneClaim.ToString());
                properties.Add(prop);
            }

            return properties;
		}

		/// <summary>
		/// Builds one SharedToUsers property for each resolvable user id, then one SharedToGroups
		/// property for each resolvable group id, so all user entries come before all group
		/// entries. The value stored is the PrincipalInfo.ObjectId, not the input key. For example,
		/// usersSharedTo {5, 9} with only key 5 mapped to ObjectId 12 yields a single SharedToUsers
		/// "12" property plus one logged error for 9. Duplicate ids produce duplicate properties,
		/// and a null sequence throws when foreach starts.
		/// </summary>
		public IList<IConfRepObjectPropertyValue> ConvertTenantShareCapableList(IEnumerable<int> usersSharedTo, IEnumerable<int> groupsSharedTo, IDictionary<int, PrincipalInfo> inputData)
		{
			List<IConfRepObjectPropertyValue> props = new List<IConfRepObjectPropertyValue>();
			int id;
			foreach (int item in usersSharedTo)
			{
				id = item;
				// A missing key is not fatal: it is traced as an error and the remaining ids are
				// still processed, so the result may be shorter than the input.
				if (inputData.ContainsKey(id))
				{
					props.Add((ConfObjectConverter.MakePropertyValue(SiteCollectionPropNames.SharedToUsers, PropFormatter.IntegerToDecimalString(inputData[id].ObjectId))));
				}
				else
				{
					_logger.TraceError("ConvertTenantShareCapableList(): Principal with id '{0}' not found in PA input data inside tenant object (main object).", id);
				}
			}
			// Group ids go through the same lookup as users, with a separate error message naming
			// a group.
			foreach (int item in groupsSharedTo)
			{
				id = item;
				if (inputData.ContainsKey(id))
				{
					props.Add((ConfObjectConverter.MakePropertyValue(SiteCollectionPropNames.SharedToGroups, PropFormatter.IntegerToDecimalString(inputData[id].ObjectId))));
				}
				else
				{
					_logger.TraceError("ConvertTenantShareCapableList(): Group with id '{0}' not found in PA input data inside tenant object (main object).", id);
				}
			}
			return props;
		}

		/// <summary>
		/// The site collection URL becomes the object path, and the object name stays null, as it
		/// does for the tenant.
		/// </summary>
		public ConfRepObjectValue2 ConvertToConfObject(SiteCollection sharePointSite, int persistentId)
		{
			var confObject = ConfObjectConverter.MakeConfObject(this._hostName, this._hostNameIsDeter);
			confObject.ObjectName = null;
			confObject.ObjectPath = sharePointSite.Url;
			confObject.ObjectType = "SiteCollection";
			confObject.ComputerName = ConfObjectConverter.TenantMetadataComputerName;

			Guid adtAuditObjectId;
			// The SharePointOnlineId is passed as the third constructor argument only when it
			// parses as a Guid. Otherwise the object is built without it, though
			// MakeSiteCollectionObjectProps still records the raw id when it is non-empty.
			if (Guid.TryParse(sharePointSite.SharePointOnlineId, out adtAuditObjectId))
			{
				return new ConfRepObjectValue2(confObject, MakeSiteCollectionObjectProps(sharePointSite, persistentId), adtAuditObjectId);
			}

			return new ConfRepObjectValue2(confObject, MakeSiteCollectionObjectProps(sharePointSite, persistentId));
		}

		private IList<IConfRepObjectPropertyValue> MakeSiteCollectionObjectProps(SiteCollection sharePointSite, int persistentId)
		{
			// The Name property uses the three-argument MakePropertyValue overload with "" as the
			// middle argument, unlike the other entries here.
			var properties =
				new List<IConfRepObjectPropertyValue>
					{
						ConfObjectConverter.MakePropertyValue(SiteCollectionPropNames.PersistentId, PropFormatter.IntegerToDecimalString(persistentId)),
						ConfObjectConverter.MakePropertyValue(SiteCollectionPropNames.Name, "", sharePointSite.Name),
						ConfObjectConverter.MakePropertyValue(SiteCollectionPropNames.RestrictLimitedAccess, sharePointSite.RestrictLimitedAccessPermissions.ToString()),
						ConfObjectConverter.MakePropertyValue(SiteCollectionPropNames.LockStatus, PropFormatter.IntegerToDecimalString((int) sharePointSite.LockStatus)),
						ConfObjectConverter.MakePropertyValue(SiteCollectionPropNames.SharingCapabilities, PropFormatter.IntegerToDecimalString((int) sharePointSite.SharingCapabilities)),
						ConfObjectConverter.MakePropertyValue(SiteCollectionPropNames.SiteCollectionType, PropFormatter.IntegerToDecimalString((int) sharePointSite.Type))
					};

			// The id property is skipped for null or empty ids, so site collections without one
			// simply lack this property.
			if (!string.IsNullOrEmpty(sharePointSite.SharePointOnlineId))
			{
				properties.Add(ConfObjectConverter.MakePropertyValue(SiteCollectionPropNames.SharePointOnlineId, sharePointSite.SharePointOnlineId));
			}

			// The URL is stored in its hex-normalized form, not as the plain string, so two URLs
			// that differ only in letter case produce the same value.
			properties.Add(ConfObjectConverter.MakePropertyValue(SiteCollectionPropNames.Url, NormalizeScUrl(sharePointSite.Url)));
			properties.Add(ConfObjectConverter.MakePropertyValue(SiteCollectionPropNames.DenyAddAndCustomizePages, PropFormatter.IntegerToDecimalString((int) sharePointSite.DenyAddAndCustomizePages)));

			return properties;
		}

		/// <summary>
		/// Returns the lower-cased url encoded as UTF-8 and written as a hexadecimal string.
		/// </summary>
		internal static string NormalizeScUrl(string url)
		{
			// Lower-casing uses the invariant culture so the result does not depend on the
			// machine's culture. A null url throws at ToLowerInvariant.
			Encoding utf8 = Encoding.UTF8;
			// Each UTF-8 byte becomes two hex digits. For example, "ab" gives bytes 0x61 0x62 and
			// the string "6162", while a non-ASCII letter encoded as two bytes contributes four
			// digits.
			var normalizedUrl = new SoapHexBinary(utf8.GetBytes(url.ToLowerInvariant())).ToString();
			return normalizedUrl;
		}

		/// <summary>
		/// Works like ConvertTenantShareCapableList for a single list. persistentId only appears in
		/// the error message, not in the returned properties.
		/// </summary>
		public IList<IConfRepObjectPropertyValue> ConvertSiteCollectionAdminList(int persistentId, IEnumerable<int> adminList, IDictionary<int, PrincipalInfo> inputData)
		{
			List<IConfRepObjectPropertyValue> props = new List<IConfRepObjectPropertyValue>();
			int id;
			foreach (var item in adminList)
			{
				id = item;
				if (inputData.ContainsKey(id))
				{
					// Each resolved admin adds a separate AdminList property holding the
					// principal's ObjectId, so the list is repeated properties rather than one
					// joined value.
					props.Add((ConfObjectConverter.MakePropertyValue(SiteCollectionPropNames.AdminList, PropFormatter.IntegerToDecimalString(inputData[id].ObjectId))));
				}
				else
				{
					_logger.TraceError("ConvertSiteCollectionAdminList(): Principal with id '{0}' not found in PA input data inside site collection object with persistentid '{1}' (main object).", id, persistentId);
				}			}
			return props;
		}

		/// <summary>
		/// A permission level is stored with object type "Group", keyed by its name with a null
		/// path.
		/// </summary>
		public ConfRepObjectValue2 ConvertToConfObject(Level item, int persistentId)
		{
			var confObject = ConfObjectConverter.MakeConfObject(this._hostName, this._hostNameIsDeter);
			confObject.ObjectName = item.Name;
			confObject.ObjectPath = null;
			confObject.ObjectType = "Group";
			confObject.ComputerName = ConfObjectConverter.TenantMetadataComputerName;
			var objectValue = new ConfRepObjectValue2(confObject, MakeLevelObjectProps(item, persistentId));

			return objectValue;
		}

		private IList<IConfRepObjectPropertyValue> MakeLevelObjectProps(Level item, int persistentId)
		{
			// Permissions is cast to ulong, not int, so every bit of the mask is kept in the
			// decimal string.
			var props = new List<IConfRepObjectPropertyValue>
			            	{
            					ConfObjectConverter.MakePropertyValue(SiteCollectionPropNames.PersistentId, PropFormatter.IntegerToDecimalString(persistentId)),
			            		ConfObjectConverter.MakePropertyValue(SiteCollectionPropNames.Permissions, SiteCollectionPropNames.PermissionsValueName, PropFormatter.IntegerToDecimalString((ulong) item.Permissions))
			            	};
            return props;
		}

        /// <summary>
        /// Returns the principal name verbatim, with no trimming or case change.
        /// </summary>
        internal static string ConvertPrincipalObjectName(Principal item)
        {
            return item.Name;
        }

		/// <summary>
		/// Determines which value expected to be used as ObjectType parameter in config server.
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		/// <exception cref="ArgumentOutOfRangeException">If value of <paramref name="item"/>.PrincipalType is <see cref="PrincipalType.SpGroup"/>, <see cref="PrincipalType.Unknown"/>, <see cref="PrincipalType.UnresolvedPrincipalString"/>, <see cref="PrincipalType.FakeAnonymousPrincipal"/> or any other unhandled value.</exception>
		internal static string ConvertPrincipalObjectType(Principal item)
		{
			// Maps principal types to config-server type names. ExtSpUser and FakeEmailPrincipal
			// both map to "ExtSpUser", and AadServicePrincipal maps to the shortened "AadSPN". The
			// explicitly listed unsupported types fall through to default and throw together with
			// any unlisted value.
			switch (item.Type)
			{
				case PrincipalType.AadGroup:
					return "AadGroup";
				case PrincipalType.AadUser:
					return "AadUser";
				case PrincipalType.AadRole:
					return "AadRole";
				case PrincipalType.AadServicePrincipal:
					return "AadSPN";
				case PrincipalType.ExtAadUser:
					return "ExtAadUser";
				case PrincipalType.AadPrincipal:
					return "AadPrincipal";
				case PrincipalType.AadGroupOwners:
					return "AadGroupOwners";
				case PrincipalType.SpUser:
					return "SpUser";
				case PrincipalType.ExtSpUser:
				case PrincipalType.FakeEmailPrincipal:
					return "ExtSpUser";
				case PrincipalType.CloudGroup:
					return "CloudGroup";
				case PrincipalType.CloudUser:
					return "CloudUser";
				case PrincipalType.WellKnownPrincipal:
					return "WellKnownPrincipal";

				case PrincipalType.UnresolvedPrincipalString:
                case PrincipalType.SpGroup:
				case PrincipalType.Unknown:
				case PrincipalType.FakeAnonymousPrincipal:
				default:
                    throw new ArgumentOutOfRangeException("item.Type", item.Type, null);
			}
		}


		/// <summary>
		/// ConvertPrincipalObjectType runs before the property list is built, so an unsupported
		/// principal type throws ArgumentOutOfRangeException and no object is returned.
		/// </summary>
		public ConfRepObjectValue2 ConvertToConfObject(Principal item, int persistentId)
		{
			var confObject = ConfObjectConverter.MakeConfObject(this._hostName, this._hostNameIsDeter);
			confObject.ObjectName = ConvertPrincipalObjectName(item);
			confObject.ObjectPath = null;
			confObject.ObjectType = ConvertPrincipalObjectType(item);
			// A fresh random Guid is generated on every call, so converting the same principal
			// twice yields two different ObjectGUID values.
			Guid persistentGroupGuid = Guid.NewGuid();
			confObject.ObjectGUID = persistentGroupGuid.ToString();
			confObject.ComputerName = ConfObjectConverter.TenantMetadataComputerName;
			var objectValue =
				new ConfRepObjectValue2(confObject, MakePrincipalObjectProps(item, persistentId));

			return objectValue;
		}

		private IList<IConfRepObjectPropertyValue> MakePrincipalObjectProps(Principal item, int persistentId)
		{
			var props =
				new List<IConfRepObjectPropertyValue>
					{
						ConfObjectConverter.MakePropertyValue(SiteCollectionPropNames.PersistentId, PropFormatter.IntegerToDecimalString(persistentId))
					};

			// At most one type-specific property is added: WellKnownType for well-known
			// principals, the role template id for AAD roles, or the dynamic flag for AAD groups.
			if (item.Type == PrincipalType.WellKnownPrincipal)
			{
				props.Add(ConfObjectConverter.MakePropertyValue(SiteCollectionPropNames.WellKnownType, PropFormatter.IntegerToDecimalString((int) item.WellKnownType)));
			}
			else if (item.Type == PrincipalType.AadRole)
			{
				props.Add(ConfObjectConverter.MakePropertyValue(SiteCollectionPropNames.AadRoleId, item.RoleTemplateId));
			}
			else if(item.Type == PrincipalType.AadGroup)
			{
				props.Add(ConfObjectConverter.MakePropertyValue(SiteCollectionPropNames.IsDynamicGroup, item.IsDynamicGroup.ToString()));
			}

			// AadId is added for any principal type, but only when it is non-empty.
			if (!string.IsNullOrEmpty(item.AadId))
			{
				props.Add(ConfObjectConverter.MakePropertyValue(SiteCollectionPropNames.AadId, item.AadId));
			}

			return props;
		}

		/// <summary>
		/// Each on-premises field is added only when it is non-empty, so the result can be an empty
		/// list when the source carries none of them.
		/// </summary>
		public IList<IConfRepObjectPropertyValue> ConvertPrincipalOnPremiseInfo(WindowsActiveDirectoryPrincipalSource source)
		{
			var props = new List<IConfRepObjectPropertyValue>();

			if (!string.IsNullOrEmpty(source.DomainFQDN))
			{
				props.Add(ConfObjectConverter.MakePropertyValue(SiteCollectionPropNames.DomainFQDN, source.DomainFQDN));
			}
			if (!string.IsNullOrEmpty(source.PrincipalSid))
			{
				props.Add(ConfObjectConverter.MakePropertyValue(SiteCollectionPropNames.PrincipalSid, source.PrincipalSid));
			}
			if (!string.IsNullOrEmpty(source.PrincipalName))
			{
				props.Add(ConfObjectConverter.MakePropertyValue(SiteCollectionPropNames.PrincipalName, source.PrincipalName));
			}
			return props;
		}

		/// <summary>
		/// Virtual groups use the shared VirtualGroupObjectType constant and, like principals, get
		/// a new random ObjectGUID on each call.
		/// </summary>
		public ConfRepObjectValue2 ConvertToVirtualGroupConfObject(VirtualGroupType type, string groupName, int persistentId)
		{
			var confObject = ConfObjectConverter.MakeConfObject(this._hostName, this._hostNameIsDeter);
			confObject.ObjectName = groupName;
			confObject.ObjectPath = null;
			confObject.ObjectType = VirtualGroupObjectType;
			Guid persistentGroupGuid = Guid.NewGuid();
			confObject.ObjectGUID = persistentGroupGuid.ToString();
			confObject.ComputerName = ConfObjectConverter.TenantMetadataComputerName;
			var objectValue =
				new ConfRepObjectValue2(confObject, MakeVirtualGropObjectProps(type, persistentId));

			return objectValue;
		}

		/// <summary>
		/// Only the persistent id and the group type, cast to its int value, are recorded. The
		/// group name lives on the object itself.
		/// </summary>
		private IList<IConfRepObjectPropertyValue> MakeVirtualGropObjectProps(VirtualGroupType type, int persistentId)
		{
			var props = new List<IConfRepObjectPropertyValue>
			            	{
			            		ConfObjectConverter.MakePropertyValue(SiteCollectionPropNames.PersistentId, PropFormatter.IntegerToDecimalString(persistentId)),
			            		ConfObjectConverter.MakePropertyValue(SiteCollectionPropNames.Type, PropFormatter.IntegerToDecimalString((int)type))
			            	};
		    return props;
		}

		internal static partial class SiteCollectionPropNames
		{
			public const string TenantObjectId = "TenantObjectId";
			public const string AdminList = "AdminList";
			public const string RestrictLimitedAccess = "RestrictLimitedAccess";
			public const string LockStatus = "LockStatus";
			public const string SharingCapabilities = "SharingCapabilities";
			public const string Name = "Name";
			/// <summary>
			/// The persistent id is written under the key "Id", not "PersistentId", so readers
			/// looking the value up by key must use "Id".
			/// </summary>
			public const string PersistentId = "Id";
			public const string ConfObjectComputerName = "ConfObjectComputerName";
			public const string SiteCollectionType = "SiteCollectionType";
			public const string DenyAddAndCustomizePages = "DenyAddAndCustomizePages";
            /// <summary>
            /// The shared-object count names are plain property keys whose values are set to the
            /// same strings as the constant names.
            /// </summary>
            public const string AnonymousSharedObjectCount = "AnonymousSharedObjectCount";
            public const string ExternalSharedObjectCount = "ExternalSharedObjectCount";

            public const string ActiveAnonymousSharedObjectCount = "ActiveAnonymousSharedObjectCount";
            public const string ActiveExternalSharedObjectCount = "ActiveExternalSharedObjectCount";

            public const string ActiveAnonymousOrExternalSharedObjectCount = "ActiveAnonymousOrExternalSharedObjectCount";
		}
	}
}
