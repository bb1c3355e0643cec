/*
 * Converts SharePoint snapshot entities into configuration-repository object values: the farm, web
 * applications, site collections, permission levels, principals, permission policies, assigned
 * policies, anonymity settings and alternate URLs. Each public ConvertTo method gets a base object
 * from ConfObjectConverter.MakeConfObject, using the sid and PII flag given to the constructor. It
 * sets ComputerName to "spa" and a fixed type string, then pairs that object with a property list
 * from the matching private GetProperties overload. Ids, zones and masks are written as decimal
 * strings through PropFormatter, and booleans through ToString. References to principals are
 * resolved through a caller-supplied dictionary keyed by snapshot principal id; an id missing from
 * it is logged and its property is left out, and nothing is thrown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Ellavan.Common.SitLib.Upload.DataBase.ConfRep;
using Ellavan.Common.SitLib.Upload.Importer.Farm;
using Ellavan.Common.SitLib.Utils;
using Ellavan.Spa.Common.Sit.Upload.Importer.Farm;
using Ellavan.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection;

namespace Ellavan.Spa.Sit.Upload.Importer.Farm
{
	// Inside this namespace a bare Farm names the namespace itself; the snapshot row is meant.
	using Farm = Ellavan.Spa.Sit.Snapshot.Entity.Common.Farm;

	/// <summary>
	/// Instances hold only the three constructor values, which are read and never changed, so one
	/// converter can be reused for every entity of an import that shares the same sid and PII flag.
	/// </summary>
	internal class FarmObjectsConverter
	{
		public const string AllFarmLevelObjects = "SPA_FARM_LEVEL_{9672C66A-D58E-4F81-9CEE-C6F4BB987C45}";
		public const string AllFarmLevelObjectsInterrupted = "SPA_FARM_LEVEL_INTERRUPTED_{9672C66A-D58E-4F81-9CEE-C6F4BB987C45}";

		/// <summary>
		/// Passed as the middle argument of MakePropertyValue for the web application permission
		/// value and the site collection display name; the other properties use the two-argument
		/// form or the literal "SharePoint".
		/// </summary>
		internal const string SpUserObjectType = "SharePoint User";

		/// <summary>
		/// Handed unchanged to every MakeConfObject call, so all objects built by one instance
		/// carry the same sid and PII setting.
		/// </summary>
		private readonly string _sid;
		private readonly bool _isPiiChange;
		private readonly ITraceLogger _log;

		public FarmObjectsConverter(string sid, bool isPiiChange, ITraceLogger log)
		{
			_sid = sid;
			_isPiiChange = isPiiChange;
			_log = log;
		}

		/// <summary>
		/// Built once by the static initializer and shared by all instances;
		/// GetUserPermissionsProperties uses it to work out which permissions are denied.
		/// </summary>
		public static readonly ulong PermissionMask = GetPermissionMask();
		/// <summary>
		/// ORs together every member of Permission except FullMask. If the enum had members 1, 2
		/// and 4 besides FullMask, the result would be 7. Enum.GetValues may list aliased members
		/// twice, but OR-ing a value a second time changes nothing.
		/// </summary>
		private static ulong GetPermissionMask()
		{
			ulong result = 0;
			foreach (Permission item in Enum.GetValues(typeof(Permission)))
			{
				// FullMask is skipped, so its bits enter the mask only where some other member
				// also sets them.
				if (item != Permission.FullMask)
				{
					result |= (ulong)item;
				}
			}

			return result;
		}

		#region converters

		/// <summary>
		/// The farm object has no name and no path; its identity is carried only by the
		/// SharePointFarmID property.
		/// </summary>
		public ConfRepObjectValue2 ConvertToConfObject(Farm farm)
		{
			var computerObject = ConfObjectConverter.MakeConfObject(_sid, _isPiiChange);
			//Create Object for Farm
			computerObject.ObjectName = null;
			computerObject.ObjectPath = null;
			computerObject.ObjectType = "SPA Farm";
			computerObject.ComputerName = "spa";
			// The two-argument ConfRepObjectValue2 constructor is used here; only site collections
			// pass a third SharePoint id argument.
			var objectValue = new ConfRepObjectValue2(computerObject, GetProperties(farm));
			return objectValue;
		}

		/// <summary>
		/// The web application is addressed by its URL as ObjectPath. webAppId is the caller's
		/// local id and is written as the WebAppID property; the snapshot's own webApp.Id appears
		/// only in log messages.
		/// </summary>
		public ConfRepObjectValue2 ConvertToConfObject(WebApplication webApp, int webAppId, ICollection<Zone> webAppZones, IDictionary<int, PrincipalInfo> allPrincipalInfos)
		{
			var computerObject = ConfObjectConverter.MakeConfObject(_sid, _isPiiChange);
			computerObject.ObjectName = null;
			computerObject.ObjectPath = webApp.Url;
			computerObject.ObjectType = "SPA WebApp";
			computerObject.ComputerName = "spa";
			var objectValue = new ConfRepObjectValue2(computerObject,
												   GetProperties(webApp, webAppId, webAppZones, allPrincipalInfos));
			return objectValue;
		}

		/// <summary>
		/// Produces a second object for the same web application that holds only its permission
		/// bits. It has no path and is tied back to the application through the LocalId property.
		/// </summary>
		public ConfRepObjectValue2 ConvertToUserPermissionsConfObject(WebApplication webApp, int webAppId)
		{
			ConfRepComputerObject2 computerObject = ConfObjectConverter.MakeConfObject(_sid, _isPiiChange);
			computerObject.ObjectName = null;
			computerObject.ObjectPath = null;
			computerObject.ObjectType = "SPA WebApp UserPermissions";
			computerObject.ComputerName = "spa";
			var objectValue = new ConfRepObjectValue2(computerObject,
												   GetUserPermissionsProperties(webApp, webAppId));
			return objectValue;
		}

		private IList<IConfRepObjectPropertyValue> GetProperties(Farm farm)
		{
			List<IConfRepObjectPropertyValue> propertyValues = new List<IConfRepObjectPropertyValue>
																   {
																	   ConfObjectConverter.MakePropertyValue
																		   ("GuestSharingEnabled",
																			farm.GuestSharingEnabled.ToString()),
																	   ConfObjectConverter.MakePropertyValue
																		   ("GuestSharingUIEnabled",
																			farm.GuestSharingUIEnabled.ToString()),
																	   ConfObjectConverter.MakePropertyValue
																		   ("SharePointFarmID",
																			farm.SharePointId.ToString())
																   };
			return propertyValues;
		}

		/// <summary>
		/// Properties are added in a fixed order: four base values, then one Zone entry per zone,
		/// then the managed principal if it resolves. An empty zone collection adds no Zone
		/// entries.
		/// </summary>
		private IList<IConfRepObjectPropertyValue> GetProperties(WebApplication webApp, int webAppId, ICollection<Zone> webAppZones, IDictionary<int, PrincipalInfo> allPrincipalInfos)
		{
			List<IConfRepObjectPropertyValue> propertyValues = new List<IConfRepObjectPropertyValue>
																   {
																	   ConfObjectConverter.MakePropertyValue
																		   ("WebAppID",
																			PropFormatter.IntegerToDecimalString(
																				webAppId)),
																	   ConfObjectConverter.MakePropertyValue
																		   ("CentralAdmin",
																			webApp.IsCentralAdmin.ToString()),
																	   ConfObjectConverter.MakePropertyValue(
																		   "DisplayName", webApp.Name),
																	   ConfObjectConverter.MakePropertyValue(
																		   "WebAppPermission", SpUserObjectType,
																		   PropFormatter.IntegerToDecimalString(
																			   (ulong)webApp.UserPermissions))
																   };

			foreach (var zone in webAppZones)
			{
				propertyValues.Add(ConfObjectConverter.MakePropertyValue
									 ("Zone", PropFormatter.IntegerToDecimalString((int)zone)));
			}

			// A value of -1 means no managed principal, so nothing is looked up or logged.
			if (webApp.ManagedPrincipalId != -1)
			{
				// The snapshot principal id is translated to the PrincipalInfo ObjectId before it
				// is stored. An id not in the dictionary is logged, and the property is omitted
				// instead of failing the conversion.
				if (allPrincipalInfos.ContainsKey(webApp.ManagedPrincipalId))
				{
					propertyValues.Add(
						ConfObjectConverter.MakePropertyValue(
							"ManagedPrincipalId",
							PropFormatter.IntegerToDecimalString(allPrincipalInfos[webApp.ManagedPrincipalId].ObjectId)));
				}
				else
				{
					_log.TraceError("Can't find principal. Id={0}, Snapshot WebApp Id={1}", webApp.ManagedPrincipalId, webApp.Id);
				}
			}

			return propertyValues;
		}

		/// <summary>
		/// The granted bits and their complement within PermissionMask are written side by side, so
		/// a reader needs no knowledge of the enum to see what was withheld.
		/// </summary>
		private IList<IConfRepObjectPropertyValue> GetUserPermissionsProperties(WebApplication webApp,
																				int webAppId)
		{
			List<IConfRepObjectPropertyValue> propertyValues = new List<IConfRepObjectPropertyValue>
																   {
																	   ConfObjectConverter.MakePropertyValue(
																		   "LocalId",
																		   PropFormatter.IntegerToDecimalString(
																			   webAppId)),
																	   ConfObjectConverter.MakePropertyValue(
																		   "WebAppPermission",
																		   PropFormatter.IntegerToDecimalString(
																			   (ulong)webApp.UserPermissions)),
																	   ConfObjectConverter.MakePropertyValue(
																		   "WebAppPermissionDenied",
																		   PropFormatter.IntegerToDecimalString(
																			   PermissionMask & ~(ulong)webApp.UserPermissions))
																   };

			return propertyValues;
		}

		/// <summary>
		/// Unlike the other converters, this one passes SharePointId as a third constructor
		/// argument. The same id is also written as the SharePointSiteGuid property.
		/// </summary>
		public ConfRepObjectValue2 ConvertToConfObject(SiteCollection siteCollection, int siteCollectionId,
													   IDictionary<int, PrincipalInfo> allPrincipalInfos)
		{
			var computerObject = ConfObjectConverter.MakeConfObject(_sid, _isPiiChange);
			computerObject.ObjectName = null;
			computerObject.ObjectPath = siteCollection.Url;
			computerObject.ObjectType = "SPA Site Collection";
			computerObject.ComputerName = "spa";
			var objectValue = new ConfRepObjectValue2(computerObject,
												   GetProperties(siteCollection, siteCollectionId, allPrincipalInfos),
												   siteCollection.SharePointId);
			return objectValue;
		}

		/// <summary>
		/// LocalId and DisplayName come first, then the resolvable administrators, then the
		/// sharing, lock and GUID properties in that order.
		/// </summary>
		private IList<IConfRepObjectPropertyValue> GetProperties(SiteCollection siteCollection, int siteCollectionId,
																 IDictionary<int, PrincipalInfo> allPrincipalInfos)
		{
			List<IConfRepObjectPropertyValue> propertyValues = new List<IConfRepObjectPropertyValue>
																   {
																	   ConfObjectConverter.MakePropertyValue
																		   ("LocalId",
																			PropFormatter.IntegerToDecimalString(
																				siteCollectionId)),
																	   ConfObjectConverter.MakePropertyValue
																		   ("DisplayName", SpUserObjectType,
																			siteCollection.Name)
																   };

			// -1 marks an absent primary administrator. A present id goes through the same
			// dictionary lookup and logging as the web application's managed principal.
			if (siteCollection.PrimaryAdminId != -1)
			{
				if (allPrincipalInfos.ContainsKey(siteCollection.PrimaryAdminId))
				{
					propertyValues.Add(ConfObjectConverter.MakePropertyValue("PrimaryAdminID", PropFormatter.IntegerToDecimalString(allPrincipalInfos[siteCollection.PrimaryAdminId].ObjectId)));
				}
				else
				{
					_log.TraceError("Can't find principal. Id={0}, Snapshot SiteCollection Id={1}", siteCollection.PrimaryAdminId, siteCollection.Id);
				}
			}

			// The secondary administrator follows the same rule independently, so one of the two
			// can be written while the other is only logged.
			if (siteCollection.SecondaryAdminId != -1)
			{
				if (allPrincipalInfos.ContainsKey(siteCollection.SecondaryAdminId))
				{
					propertyValues.Add(ConfObjectConverter.MakePropertyValue("SecondaryAdminID", PropFormatter.IntegerToDecimalString(allPrincipalInfos[siteCollection.SecondaryAdminId].ObjectId)));
				}
				else
				{
					_log.TraceError("Can't find principal. Id={0}, Snapshot SiteCollection Id={1}", siteCollection.SecondaryAdminId, siteCollection.Id);

				}
			}

			propertyValues.Add(ConfObjectConverter.MakePropertyValue("RestrictLimitedAccess", siteCollection.RestrictLimitedAccess.ToString()));

			propertyValues.Add(ConfObjectConverter.MakePropertyValue("ShareByLinkEnabled", siteCollection.ShareByLinkEnabled.ToString()));

			// LockStatus is stored as its underlying integer, not as its name.
			propertyValues.Add(ConfObjectConverter.MakePropertyValue("LockStatus",
																	 PropFormatter.IntegerToDecimalString((int)siteCollection.LockStatus)));

			propertyValues.Add(ConfObjectConverter.MakePropertyValue("SharePointSiteGuid", siteCollection.SharePointId.ToString()));

			return propertyValues;
		}

		/// <summary>
		/// Returns bare properties rather than an object, one SCAdminID per administrator that
		/// resolves. Repeated administrators produce repeated entries, unresolved ones are logged
		/// with the caller's site collection id, and an empty sequence gives an empty list.
		/// </summary>
		public IList<IConfRepObjectPropertyValue> ConvertSiteCollectionAdminList(int siteCollectionId, IEnumerable<Administrator> administrators, IDictionary<int, PrincipalInfo> allPrincipalInfos)
		{
			List<IConfRepObjectPropertyValue> propertyValues = new List<IConfRepObjectPropertyValue>();
			foreach (var administrator in administrators)
			{
				if (allPrincipalInfos.ContainsKey(administrator.PrincipalId))
				{
					propertyValues.Add(ConfObjectConverter.MakePropertyValue("SCAdminID", PropFormatter.IntegerToDecimalString(allPrincipalInfos[administrator.PrincipalId].ObjectId)));
				}
				else
				{
					_log.TraceError("Can't find principal. Id={0}, Snapshot SiteCollection Id={1}", administrator.PrincipalId, siteCollectionId);
				}
			}

			return propertyValues;
		}

		/// <summary>
		/// The id is written exactly as given, with no dictionary lookup, so the caller must pass
		/// the value that should be stored.
		/// </summary>
		public IConfRepObjectPropertyValue ConvertFarmAdminProperty(int principalId)
		{
			return ConfObjectConverter.MakePropertyValue("PrimaryAdminID", PropFormatter.IntegerToDecimalString(principalId));
		}

		/// <summary>
		/// Permission levels are identified by name rather than path; the grant mask goes under the
		/// "SharePoint" qualifier.
		/// </summary>
		public ConfRepObjectValue2 ConvertToConfObject(Level level, int levelId)
		{
			var computerObject = ConfObjectConverter.MakeConfObject(_sid, _isPiiChange);
			computerObject.ObjectName = level.Name;
			computerObject.ObjectPath = null;
			computerObject.ObjectType = "SPA SP Permission Level";
			computerObject.ComputerName = "spa";
			var objectValue = new ConfRepObjectValue2(computerObject, GetProperties(level, levelId));
			return objectValue;

		}

		private IList<IConfRepObjectPropertyValue> GetProperties(Level level, int levelId)
		{
			List<IConfRepObjectPropertyValue> propertyValues = new List<IConfRepObjectPropertyValue>
			{
				ConfObjectConverter.MakePropertyValue("LocalId", PropFormatter.IntegerToDecimalString(levelId)),
				ConfObjectConverter.MakePropertyValue("GrantRights","SharePoint", PropFormatter.IntegerToDecimalString((ulong)level.GrantMask))
			};

			return propertyValues;
		}

		/// <summary>
		/// The object type depends on the principal kind. Any PrincipalType value outside the five
		/// handled cases throws ArgumentOutOfRangeException before any properties are built.
		/// </summary>
		public ConfRepObjectValue2 ConvertToConfObject(Principal principal, int principalId)
		{
			var computerObject = ConfObjectConverter.MakeConfObject(_sid, _isPiiChange);
			computerObject.ObjectName = principal.Name;
			computerObject.ObjectPath = null;
			switch (principal.Type)
			{
				case PrincipalType.AdGroup:
					computerObject.ObjectType = "SPA AD Group";
					break;
				case PrincipalType.AdUser:
					computerObject.ObjectType = "SPA AD User";
					break;
				case PrincipalType.SpUser:
					computerObject.ObjectType = "SPA Local User";
					break;
				case PrincipalType.External:
					computerObject.ObjectType = "SPA External User";
					break;
				case PrincipalType.Unknown:
					computerObject.ObjectType = "SPA Unknown Account";
					break;
				default:
					throw new ArgumentOutOfRangeException("principal.Type", principal.Type, null);
			}
			// A fresh GUID is generated on each call, so converting the same principal twice
			// yields objects with different ObjectGUID values.
			computerObject.ObjectGUID = Guid.NewGuid().ToString();
			computerObject.ComputerName = "spa";
			var objectValue = new ConfRepObjectValue2(computerObject, GetProperties(principal, principalId));
			return objectValue;

		}

		/// <summary>
		/// The principal's Sid string is stored as given, alongside the caller's local id.
		/// </summary>
		private IList<IConfRepObjectPropertyValue> GetProperties(Principal principal, int principalId)
		{
			List<IConfRepObjectPropertyValue> propertyValues = new List<IConfRepObjectPropertyValue>
																   {
																	   ConfObjectConverter.MakePropertyValue
																		   ("LocalId",
																			PropFormatter.IntegerToDecimalString(
																				principalId)),
																	   ConfObjectConverter.MakePropertyValue("SID", principal.Sid)
																   };
			return propertyValues;
		}


		public ConfRepObjectValue2 ConvertToConfObject(PermissionPolicy permissionPolicy, int permissionPolicyId)
		{
			var computerObject = ConfObjectConverter.MakeConfObject(_sid, _isPiiChange);
			computerObject.ObjectName = permissionPolicy.Name;
			computerObject.ObjectPath = null;
			computerObject.ObjectType = "SPA SP Permission Policy";
			computerObject.ComputerName = "spa";
			var objectValue = new ConfRepObjectValue2(computerObject, GetProperties(permissionPolicy, permissionPolicyId));
			return objectValue;

		}

		/// <summary>
		/// Both the grant and deny masks are written as unsigned decimal strings, and the two site
		/// collection role flags as booleans.
		/// </summary>
		private IList<IConfRepObjectPropertyValue> GetProperties(PermissionPolicy permissionPolicy, int permissionPolicyId)
		{
			List<IConfRepObjectPropertyValue> propertyValues =
				new List<IConfRepObjectPropertyValue>
				{
					ConfObjectConverter.MakePropertyValue
						("LocalId", PropFormatter.IntegerToDecimalString(permissionPolicyId)),
					ConfObjectConverter.MakePropertyValue
						("GrantRights", PropFormatter.IntegerToDecimalString((ulong)permissionPolicy.GrantMask)),
					ConfObjectConverter.MakePropertyValue
						("DenyRights", PropFormatter.IntegerToDecimalString((ulong)permissionPolicy.DenyMask)),
					ConfObjectConverter.MakePropertyValue("IsSCAdmin", permissionPolicy.IsSCAdmin.ToString()),
					ConfObjectConverter.MakePropertyValue("IsSCAuditor", permissionPolicy.IsSCAuditor.ToString())
				};
			return propertyValues;
		}

		/// <summary>
		/// The name combines the policy name with a readable zone label, and InvariantCulture keeps
		/// the formatting independent of the thread culture. For example, a policy named "Full
		/// Read" in Zone.Intranet becomes "Full Read in Local intranet".
		/// </summary>
		public ConfRepObjectValue2 ConvertToConfObject(PrincipalPolicy principalPolicy, int principalId, int policyId, string policyName, ICollection<Zone> webAppZones)
		{
			var computerObject = ConfObjectConverter.MakeConfObject(_sid, _isPiiChange);
			computerObject.ObjectName = String.Format(CultureInfo.InvariantCulture, "{0} in {1}", policyName, ZoneLocalizer.LocalizeZone(principalPolicy.Zone));
			computerObject.ObjectPath = null;
			computerObject.ObjectType = "SPA SP Assigned Policy";
			computerObject.ComputerName = "spa";
			var objectValue = new ConfRepObjectValue2(computerObject, GetProperties(principalPolicy, principalId, policyId, webAppZones));
			return objectValue;

		}

		/// <summary>
		/// PolicyZone always keeps the zone as stored on the policy. The Zone entries list the
		/// zones it actually covers: AllZones expands to the web application's zones. For example,
		/// AllZones with webAppZones {Default, Internet} gives one PolicyZone entry plus two Zone
		/// entries.
		/// </summary>
		private IList<IConfRepObjectPropertyValue> GetProperties(PrincipalPolicy principalPolicy, int principalId, int policyId, ICollection<Zone> webAppZones)
		{
			List<IConfRepObjectPropertyValue> propertyValues = new List<IConfRepObjectPropertyValue>();
			propertyValues.Add(ConfObjectConverter.MakePropertyValue("LocalId",
																	 PropFormatter.IntegerToDecimalString(principalId)
																	));
			propertyValues.Add(ConfObjectConverter.MakePropertyValue("DisplayName", "SharePoint", principalPolicy.Name));
			propertyValues.Add(ConfObjectConverter.MakePropertyValue("PolicyZone", PropFormatter.IntegerToDecimalString((int)principalPolicy.Zone)));
			if (principalPolicy.Zone != Zone.AllZones)
			{
				propertyValues.Add(ConfObjectConverter.MakePropertyValue("Zone", PropFormatter.IntegerToDecimalString((int)principalPolicy.Zone)));
			}
			else
			{
				foreach (Zone zone in webAppZones)
				{
					propertyValues.Add(ConfObjectConverter.MakePropertyValue("Zone", PropFormatter.IntegerToDecimalString((int)zone)));
				}
			}

			propertyValues.Add(ConfObjectConverter.MakePropertyValue("PermissionPolicyID",
																	 PropFormatter.IntegerToDecimalString(policyId)
																	));
			propertyValues.Add(ConfObjectConverter.MakePropertyValue("OperateAsSystem", principalPolicy.OperateAsSystem.ToString()));
			return propertyValues;
		}

		/// <summary>
		/// The anonymity object has neither name nor path and is identified only through its
		/// LocalId property.
		/// </summary>
		public ConfRepObjectValue2 ConvertToConfObject(Anonymous anonymous, int anonymousId, ICollection<Zone> webAppZones)
		{
			var computerObject = ConfObjectConverter.MakeConfObject(_sid, _isPiiChange);
			computerObject.ObjectName = null;
			computerObject.ObjectPath = null;
			computerObject.ObjectType = "SPA SP Anonymity";
			computerObject.ComputerName = "spa";
			var objectValue = new ConfRepObjectValue2(computerObject, GetProperties(anonymous, anonymousId, webAppZones));
			return objectValue;

		}

		/// <summary>
		/// Zone expansion works the same way as for assigned policies: a specific zone yields one
		/// Zone entry, and AllZones yields one entry per web application zone.
		/// </summary>
		private IList<IConfRepObjectPropertyValue> GetProperties(Anonymous anonymous, int anonymousId, ICollection<Zone> webAppZones)
		{
			List<IConfRepObjectPropertyValue> propertyValues = new List<IConfRepObjectPropertyValue>();
			propertyValues.Add(ConfObjectConverter.MakePropertyValue("LocalId", PropFormatter.IntegerToDecimalString(anonymousId)));
			propertyValues.Add(ConfObjectConverter.MakePropertyValue("PolicyZone", PropFormatter.IntegerToDecimalString((int)anonymous.Zone)));
			if (anonymous.Zone != Zone.AllZones)
			{
				propertyValues.Add(ConfObjectConverter.MakePropertyValue("Zone", PropFormatter.IntegerToDecimalString((int)anonymous.Zone)));
			}
			else
			{
				foreach (Zone zone in webAppZones)
				{
					propertyValues.Add(ConfObjectConverter.MakePropertyValue("Zone", PropFormatter.IntegerToDecimalString((int)zone)));
				}
			}

			// IsAnonymousAllowed is cast to int, so its numeric value is stored rather than a
			// name.
			propertyValues.Add(ConfObjectConverter.MakePropertyValue("IsAnonymousAllowed", PropFormatter.IntegerToDecimalString((int)anonymous.IsAnonymousAllowed)));

			return propertyValues;
		}

		/// <summary>
		/// The URL type chooses between the intranet and public object types; any other
		/// AlternateUrlType value throws before properties are built.
		/// </summary>
		public ConfRepObjectValue2 ConvertToConfObject(AlternateUrl alternateUrl, int alternateUrlId)
		{
			var computerObject = ConfObjectConverter.MakeConfObject(_sid, _isPiiChange);
			computerObject.ObjectName = null;
			computerObject.ObjectPath = alternateUrl.Url;
			switch (alternateUrl.Type)
			{
				case AlternateUrlType.Internal:
					computerObject.ObjectType = "SPA SP Intranet Alternate URL";
					break;
				case AlternateUrlType.Public:
					computerObject.ObjectType = "SPA SP Public Alternate URL";
					break;
				default:
					throw new ArgumentOutOfRangeException("alternateUrl.Type", alternateUrl.Type, null);
			}
			computerObject.ComputerName = "spa";
			var objectValue = new ConfRepObjectValue2(computerObject, GetProperties(alternateUrl, alternateUrlId));
			return objectValue;

		}

		/// <summary>
		/// Only the local id and the zone are stored; the URL itself is carried as ObjectPath.
		/// </summary>
		private IList<IConfRepObjectPropertyValue> GetProperties(AlternateUrl alternateUrl, int alternateUrlId)
		{
			List<IConfRepObjectPropertyValue> propertyValues = new List<IConfRepObjectPropertyValue>
			{
				ConfObjectConverter.MakePropertyValue("LocalId", PropFormatter.IntegerToDecimalString(alternateUrlId)),
				ConfObjectConverter.MakePropertyValue("PolicyZone", PropFormatter.IntegerToDecimalString((int)alternateUrl.Zone))
			};
			return propertyValues;
		}

		#endregion converters

		#region readers

		/// <summary>
		/// Maps zones to the display labels used in assigned policy names. Intranet becomes "Local
		/// intranet" and AllZones becomes "All zones"; any unlisted value falls back to its enum
		/// name, so the lookup never throws.
		/// </summary>
		private static class ZoneLocalizer
		{
			public static string LocalizeZone(Zone zone)
			{
				switch (zone)
				{
					case Zone.AllZones:
						return "All zones";
					case Zone.Custom:
						return ("Custom");
					case Zone.Default:
						return ("Default");
					case Zone.Extranet:
						return ("Extranet");
					case Zone.Internet:
						return ("Internet");
					case Zone.Intranet:
						return "Local intranet";
					default:
						return zone.ToString();
				}
			}
		}

		#endregion readers
	}
}
