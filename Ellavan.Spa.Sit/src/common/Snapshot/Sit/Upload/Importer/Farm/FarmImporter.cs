/*
 * Imports a farm snapshot into the configuration repository in two phases: first the objects
 * shared by the whole farm, then each site collection as its own segment. ImportSharedScopeObjects
 * reads the common snapshot reader and writes the farm, principals, web applications, alternate
 * URLs, levels, site collections and policies through bdm. While doing so it fills the inherited
 * principal and level maps and the instance dictionaries webApps, siteCollections,
 * webAppPolicyAclIds and anonymousPolicyAclIds. ImportSiteCollectionObjects must run after that
 * for each segment from GetSiteCollections, because it reads those dictionaries with indexers.
 * Broken references and duplicate ids found while importing are traced and raised as schema
 * violation events, and the loop moves on to the next row.
 */
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Upload.DataBase.ConfRep;
using Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting;
using Ellavan.Common.SitLib.Upload.Importer;
using Ellavan.Common.SitLib.Upload.Importer.Common;
using static Ellavan.Common.SitLib.Upload.Importer.Common.CommonImporter;
using Ellavan.Common.SitLib.Utils;
using Ellavan.Spa.Common.Sit.Upload.Importer.Farm;
using Ellavan.Spa.Sit.Snapshot;
using Ellavan.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.Spa.Sit.Snapshot.Reader;
using Ellavan.Spa.Sit.Upload.DataBase.ConfRep;

using System;
using System.Collections.Generic;

namespace Ellavan.Spa.Sit.Upload.Importer.Farm
{
	/// <summary>
	/// Farm importer built on SpImporter; the shared-scope pass records web application and site
	/// collection state that the per-segment callbacks later read back by segment.
	/// </summary>
	class FarmImporter : SpImporter
	{
		#region Private Fields
		/// <summary>
		/// Gives both the common reader for the shared pass and a per-segment reader, fetched by
		/// site collection id, for each segment.
		/// </summary>
		private Snapshot.Reader.ISnapshotReader snapshotReader;
		#endregion Private Fields

		#region Protected Fields
		/// <summary>
		/// Converts shared-scope snapshot entities such as the farm, principals, web applications
		/// and policies into repository object values.
		/// </summary>
		protected FarmObjectsConverter foc;
		/// <summary>
		/// Converts per-site-collection entities such as objects, site groups and site users into
		/// repository object values.
		/// </summary>
		protected SiteCollectionConverter scc;
		#endregion Protected Fields

		#region Private Fields
		/// <summary>
		/// Each entry maps a FarmSiteCollectionInfo to itself, so GetSiteCollections hands out the
		/// keys and the segment callbacks find the same info again by that key.
		/// </summary>
		private Dictionary<ISegmentInfo, FarmSiteCollectionInfo> siteCollections = new Dictionary<ISegmentInfo, FarmSiteCollectionInfo>();
		/// <summary>
		/// Keyed by snapshot web application id; later loops read it with the indexer, so a row
		/// naming an unknown web application throws KeyNotFoundException instead of being reported.
		/// </summary>
		private Dictionary<int, WebAppInfo> webApps = new Dictionary<int, WebAppInfo>();
		/// <summary>
		/// Per snapshot web application id, the user policy ACL guids created in the shared pass;
		/// ImportSiteCollectionObjects adds them to every object of each site collection in that
		/// web application.
		/// </summary>
		private Dictionary<int, List<Guid>> webAppPolicyAclIds = new Dictionary<int, List<Guid>>();
		/// <summary>
		/// Per snapshot web application id, the anonymous policy ACL guids, used the same way as
		/// webAppPolicyAclIds.
		/// </summary>
		private Dictionary<int, List<Guid>> anonymousPolicyAclIds = new Dictionary<int, List<Guid>>();
		#endregion Private Fields

		#region Public Constructors
		/// <summary>
		/// Passes the connection, bulk data manager, state switcher, cancellation token and trace
		/// logger to the base importer and keeps only the snapshot reader itself.
		/// </summary>
		public FarmImporter(string databaseConnectionString, BulkDataManager bulkDataManager, ImportStateSwitcher switcher, ISnapshotReader reader, ICancellationToken cancellationToken, ITraceLogger trace)
			: base(databaseConnectionString, bulkDataManager, switcher, cancellationToken, trace)
		{
			this.snapshotReader = reader;
		}
		#endregion Public Constructors

		#region Protected Methods
		/// <summary>
		/// Writes farm-wide objects in dependency order: farm, principals, web applications,
		/// alternate URLs, farm admin, memberships, levels, site collections, permission policies,
		/// then user and anonymous policies.
		/// </summary>
		protected override void ImportSharedScopeObjects()
		{
			ICommonSnapshotReader commonSnapshotReader = snapshotReader.GetCommonSnapshotReader();
			Snapshot.Entity.Common.Farm farm = commonSnapshotReader.GetFarmProvider().Get();
			// The farm object's returned id is used below as the segment id under which every
			// shared object is written, and as the target of the farm admin property and ACL.
			int commonObjectSegmentId = bdm.Write(foc.ConvertToConfObject(farm));
			// Groups zones by web application id so each web application and policy can be
			// converted with its own zone list; for example, rows (1, A), (1, B), (2, A) give 1 →
			// [A, B] and 2 → [A].
			Dictionary<int, ICollection<Zone>> webAppZones = new Dictionary<int, ICollection<Zone>>();
			foreach (WebApplicationZone current in commonSnapshotReader.GetWebApplicationZoneProvider())
			{
				ICollection<Zone> collection;
				if (!webAppZones.TryGetValue(current.WebAppId, out collection))
				{
					collection = new List<Zone>();
					webAppZones.Add(current.WebAppId, collection);
				}
				collection.Add(current.Zone);
			}
			// Each principal referenced by a policy is preloaded with a null name, and only those
			// keys are filled in as principals are read, so the map holds just the names the
			// policy loop needs.
			Dictionary<int, string> principalNames = new Dictionary<int, string>();
			Dictionary<int, PrincipalPolicy> principalPolicies = new Dictionary<int, PrincipalPolicy>();
			foreach (PrincipalPolicy current2 in commonSnapshotReader.GetPrincipalPolicyProvider())
			{
				// Dictionary.Add throws if two policies share an id.
				principalPolicies.Add(current2.Id, current2);
				if (!principalNames.ContainsKey(current2.PrincipalId))
				{
					principalNames.Add(current2.PrincipalId, null);
				}
			}
			// TransitId values are extra ids that resolve to a PrincipalId; a repeated TransitId
			// is reported and its later row dropped, so each one stays bound to its first
			// principal.
			HashSet<int> transitIdSet = new HashSet<int>();
			Dictionary<int, List<int>> transitIdsByPrincipal = new Dictionary<int, List<int>>();
			foreach (TransitPrincipal current3 in commonSnapshotReader.GetTransitPrincipalProvider())
			{
				if (transitIdSet.Contains(current3.TransitId))
				{
					trace.TraceError(o.ge(-843016089), new object[]
					{
						current3.TransitId
					});
					base.RaiseSchemaViolationImportErrorEvent(SeverityLevel.Error);
				}
				else
				{
					transitIdSet.Add(current3.TransitId);
					List<int> collection2;
					if (!transitIdsByPrincipal.TryGetValue(current3.PrincipalId, out collection2))
					{
						collection2 = new List<int>();
						transitIdsByPrincipal.Add(current3.PrincipalId, collection2);
					}
					collection2.Add(current3.TransitId);
				}
			}
			ConfRepSecurityValue2 confRepSecurityValue;
			foreach (Principal current4 in commonSnapshotReader.GetPrincipalProvider())
			{
				// Every principal row is written, even a duplicate; only the first row with a
				// given id is entered in the maps.
				IConfRepObjectValue2 confRepObjectValue = foc.ConvertToConfObject(current4, commonObjectSegmentId);
				int principalObjectId = bdm.Write(confRepObjectValue, commonObjectSegmentId);
				// The converted object's ObjectGUID becomes the principal's identity in every ACL
				// entry written for it.
				Guid objectGuid = new Guid(((IConfRepObject)confRepObjectValue.ConfRepObject).ObjectGUID);
				if (!principalIdToInfoMap.ContainsKey(current4.Id))
				{
					// The second argument is true for every principal type except a directory
					// group.
					PrincipalInfo value = new PrincipalInfo(current4.Id, !IsGroupPrincipal(current4.Type))
					{
						ObjectId = principalObjectId,
						ObjectGuid = objectGuid
					};
					principalIdToInfoMap.Add(current4.Id, value);
					principalObjectIdToInfoMap.Add(principalObjectId, value);
				}
				else
				{
					trace.TraceError(o.ge(-843016159), new object[]
					{
						current4.Id
					});
					base.RaiseSchemaViolationImportErrorEvent(SeverityLevel.Error);
				}
				// A principal id that also appears as a TransitId is reported as a conflict, but
				// the principal is still written.
				if (transitIdSet.Contains(current4.Id))
				{
					trace.TraceError(o.ge(-843015944), new object[]
					{
						current4.Id
					});
					base.RaiseSchemaViolationImportErrorEvent(SeverityLevel.Error);
				}
				if (principalNames.ContainsKey(current4.Id))
				{
					principalNames[current4.Id] = current4.Name;
				}
				List<int> collection3;
				if (transitIdsByPrincipal.TryGetValue(current4.Id, out collection3))
				{
					foreach (int current5 in collection3)
					{
						if (!principalIdToInfoMap.ContainsKey(current5))
						{
							// A TransitId maps to the same PrincipalInfo instance as its
							// principal. For example, principal 5 with TransitIds 20 and 21 makes
							// entries 20 and 21 resolve to the ObjectId and ObjectGuid of 5.
							principalIdToInfoMap.Add(current5, principalIdToInfoMap[current4.Id]);
						}
						else
						{
							trace.TraceError(o.ge(-843016001), new object[]
							{
								current5
							});
							base.RaiseSchemaViolationImportErrorEvent(SeverityLevel.Error);
						}
						// The principal's name is copied under the TransitId so a policy that
						// names the TransitId still gets a name.
						if (principalNames.ContainsKey(current5))
						{
							principalNames[current5] = current4.Name;
						}
					}
				}
			}
			// Any group of TransitIds whose principal never appeared is reported once, listing its
			// ids joined into one string.
			foreach (KeyValuePair<int, List<int>> current6 in transitIdsByPrincipal)
			{
				if (!principalIdToInfoMap.ContainsKey(current6.Key))
				{
					trace.TraceError(o.ge(-843016064), new object[]
					{
						string.Join(o.ge(-843010022), current6.Value.ConvertAll<string>((int a) =>
						{
							return a.ToString();
						}).ToArray()),
						current6.Key
					});
					base.RaiseSchemaViolationImportErrorEvent(SeverityLevel.Error);
				}
			}
			webAppPolicyAclIds = new Dictionary<int, List<System.Guid>>();
			foreach (WebApplication current7 in commonSnapshotReader.GetWebApplicationProvider())
			{
				ICollection<Zone> collection4;
				// A web application with no zones is converted with an empty list and only a
				// warning is traced.
				if (!webAppZones.TryGetValue(current7.Id, out collection4))
				{
					collection4 = new List<Zone>();
					trace.TraceWarning(o.ge(-843014333), new object[]
					{
						current7.Id
					});
				}
				// Principals must already be in principalIdToInfoMap here, since the conversion
				// receives that map.
				IConfRepObjectValue2 confRepObjectValue2 = foc.ConvertToConfObject(current7, commonObjectSegmentId, collection4, principalIdToInfoMap);
				int webAppObjectId = bdm.Write(confRepObjectValue2, commonObjectSegmentId);
				WebAppInfo webAppInfo = new WebAppInfo(current7.Id)
				{
					ObjectId = webAppObjectId
				};
				webApps.Add(current7.Id, webAppInfo);
				// The user permissions object is written as a child of the web application, and
				// the ACL below refers to it by its returned id.
				int userPermissionsObjectId = bdm.Write(foc.ConvertToUserPermissionsConfObject(current7, webAppObjectId), webAppObjectId);
				Dictionary<int, Guid> userPermissionsAclTargets = new Dictionary<int, Guid>();
				Dictionary<Guid, IConfRepSecurityValue2> userPermissionsAcls = new Dictionary<Guid, IConfRepSecurityValue2>();
				// The ACL holds a single entry of Guid.Empty with the user permissions object id;
				// it is attached to the web application object, and its guid is stored so each
				// site collection of the web application gets it too.
				confRepSecurityValue = new ConfRepSecurityValue2((int)ConfRepACLType.WebAppUserPermissions, true, new IConfRepSecurityEntry[0]);
				confRepSecurityValue.SecurityEntries.Add(new ConfRepSecurityEntry(System.Guid.Empty, userPermissionsObjectId));
				Guid userPermissionsAclGuid = System.Guid.NewGuid();
				userPermissionsAclTargets.Add(webAppObjectId, userPermissionsAclGuid);
				userPermissionsAcls.Add(userPermissionsAclGuid, confRepSecurityValue);
				bdm.WriteSecurity(userPermissionsAclTargets, userPermissionsAcls, new int[0]);
				webAppInfo.UserPermissionsAclId = userPermissionsAclGuid;
				// A ManagedPrincipalId of -1 means none, and it is skipped without any error.
				if (current7.ManagedPrincipalId != -1)
				{
					PrincipalInfo principalInfo;
					if (principalIdToInfoMap.TryGetValue(current7.ManagedPrincipalId, out principalInfo))
					{
						Dictionary<int, Guid> poolAdminAclTargets = new Dictionary<int, Guid>();
						Dictionary<Guid, IConfRepSecurityValue2> poolAdminAcls = new Dictionary<Guid, IConfRepSecurityValue2>();
						confRepSecurityValue = new ConfRepSecurityValue2((int)ConfRepACLType.WebAppPoolAdmin, true, new IConfRepSecurityEntry[0]);
						// The pool admin ACL holds the managed principal's guid with entry value
						// 0; PoolAdmAclId stays null when the principal cannot be resolved.
						confRepSecurityValue.SecurityEntries.Add(new ConfRepSecurityEntry(principalInfo.ObjectGuid, 0));
						Guid poolAdminAclGuid = System.Guid.NewGuid();
						poolAdminAclTargets.Add(webAppObjectId, poolAdminAclGuid);
						poolAdminAcls.Add(poolAdminAclGuid, confRepSecurityValue);
						bdm.WriteSecurity(poolAdminAclTargets, poolAdminAcls, new int[0]);
						webAppInfo.PoolAdmAclId = new Guid?(poolAdminAclGuid);
					}
					else
					{
						trace.TraceError(o.ge(-843014373), new object[]
						{
							current7.ManagedPrincipalId,
							current7.Id
						});
						base.RaiseSchemaViolationImportErrorEvent(SeverityLevel.Error);
					}
				}
			}
			// Alternate URLs must come after the web application loop, because webApps is read
			// with the indexer.
			foreach (AlternateUrl current9 in commonSnapshotReader.GetAlternateUrlProvider())
			{
				int urlWebAppObjectId = webApps[current9.WebAppId].ObjectId;
				IConfRepObjectValue2 confRepObjectValue4 = foc.ConvertToConfObject(current9, urlWebAppObjectId);
				bdm.Write(confRepObjectValue4, urlWebAppObjectId);
			}
			PrincipalInfo principalInfo2;
			// When the farm admin account resolves, a farm admin property is added to the farm
			// object and a FarmAdmin ACL with that principal's guid is attached to it; otherwise
			// neither is written.
			if (principalIdToInfoMap.TryGetValue(farm.FarmAdminAccountId, out principalInfo2))
			{
				IConfRepObjectPropertyValue confRepObjectPropertyValue = foc.ConvertFarmAdminProperty(principalInfo2.ObjectId);
				bdm.AddObjectData(commonObjectSegmentId, new ConfRepObjectValue2(null, new IConfRepObjectPropertyValue[]
				{
					confRepObjectPropertyValue
				}, new IConfRepSecurityValue2[0]));
				Dictionary<int, Guid> farmAdminAclTargets = new Dictionary<int, Guid>();
				Dictionary<Guid, IConfRepSecurityValue2> farmAdminAcls = new Dictionary<Guid, IConfRepSecurityValue2>();
				confRepSecurityValue = new ConfRepSecurityValue2((int)ConfRepACLType.FarmAdmin, true, new IConfRepSecurityEntry[0]);
				confRepSecurityValue.SecurityEntries.Add(new ConfRepSecurityEntry(principalInfo2.ObjectGuid, 0));
				Guid farmAdminAclGuid = System.Guid.NewGuid();
				farmAdminAclTargets.Add(commonObjectSegmentId, farmAdminAclGuid);
				farmAdminAcls.Add(farmAdminAclGuid, confRepSecurityValue);
				bdm.WriteSecurity(farmAdminAclTargets, farmAdminAcls, new int[0]);
			}
			else
			{
				trace.TraceError(o.ge(-843014186), new object[]
				{
					farm.FarmAdminAccountId
				});
				base.RaiseSchemaViolationImportErrorEvent(SeverityLevel.Error);
			}
			// Both ends of a membership must be known principals; the link is recorded by
			// repository object ids through mbag, and a missing child is reported before the
			// parent is looked up.
			foreach (PrincipalMembership current10 in commonSnapshotReader.GetPrincipalMembershipProvider())
			{
				PrincipalInfo principalInfo3;
				if (!principalIdToInfoMap.TryGetValue(current10.ChildId, out principalInfo3))
				{
					trace.TraceError(o.ge(-843014236), new object[]
					{
						current10.ChildId
					});
					base.RaiseSchemaViolationImportErrorEvent(SeverityLevel.Error);
				}
				else
				{
					PrincipalInfo principalInfo4;
					if (!principalIdToInfoMap.TryGetValue(current10.ParentId, out principalInfo4))
					{
						trace.TraceError(o.ge(-843014545), new object[]
						{
							current10.ParentId
						});
						base.RaiseSchemaViolationImportErrorEvent(SeverityLevel.Error);
					}
					else
					{
						mbag.AddMemberOf(principalInfo3.ObjectId, principalInfo4.ObjectId);
					}
				}
			}
			// permissionLevelIdMap maps a snapshot level id to its repository object id, and that
			// id becomes the entry value in object ACLs during segment import.
			foreach (Snapshot.Entity.Common.Level current11 in commonSnapshotReader.GetLevelProvider())
			{
				IConfRepObjectValue2 confRepObjectValue5 = foc.ConvertToConfObject(current11, commonObjectSegmentId);
				int value3 = bdm.Write(confRepObjectValue5, commonObjectSegmentId);
				permissionLevelIdMap.Add(current11.Id, value3);
			}
			// Site collections need webApps and the principal map already filled, and each one
			// read here becomes a segment for ImportSiteCollectionObjects.
			foreach (SiteCollection current12 in commonSnapshotReader.GetSiteCollectionProvider())
			{
				WebAppInfo webAppInfo2 = webApps[current12.WebAppId];
				IConfRepObjectValue2 confRepObjectValue6 = foc.ConvertToConfObject(current12, webAppInfo2.ObjectId, principalIdToInfoMap);
				int siteCollectionObjectId = bdm.Write(confRepObjectValue6, webAppInfo2.ObjectId);
				FarmSiteCollectionInfo farmSiteCollectionInfo = new FarmSiteCollectionInfo(current12.Id, current12.Url, current12.SharePointId, current12.RootId, current12.WebAppId)
				{
					ObjectId = siteCollectionObjectId
				};
				siteCollections.Add(farmSiteCollectionInfo, farmSiteCollectionInfo);
				Dictionary<int, Guid> siteAdminAclTargets = new Dictionary<int, Guid>();
				Dictionary<Guid, IConfRepSecurityValue2> siteAdminAcls = new Dictionary<Guid, IConfRepSecurityValue2>();
				// The site collection admin ACL gets entry value 1 for the primary admin and 2 for
				// the secondary; an id of -1 is skipped, and an unresolved id is reported with the
				// site collection's url and ids.
				ConfRepSecurityValue2 confRepSecurityValue2 = new ConfRepSecurityValue2((int)ConfRepACLType.SiteCollectionAdmins, true, new IConfRepSecurityEntry[0]);
				if (current12.PrimaryAdminId != -1)
				{
					PrincipalInfo principalInfo5;
					if (principalIdToInfoMap.TryGetValue(current12.PrimaryAdminId, out principalInfo5))
					{
						confRepSecurityValue2.SecurityEntries.Add(new ConfRepSecurityEntry(principalInfo5.ObjectGuid, 1));
					}
					else
					{
						trace.TraceError(o.ge(-843014599), new object[]
						{
							current12.PrimaryAdminId,
							current12.Id
						});
						RaiseSchemaViolationImportErrorEvent(SeverityLevel.Error, farmSiteCollectionInfo.Url, farmSiteCollectionInfo.PersistentId, farmSiteCollectionInfo.Id);
					}
				}
				if (current12.SecondaryAdminId != -1)
				{
					PrincipalInfo principalInfo6;
					if (principalIdToInfoMap.TryGetValue(current12.SecondaryAdminId, out principalInfo6))
					{
						confRepSecurityValue2.SecurityEntries.Add(new ConfRepSecurityEntry(principalInfo6.ObjectGuid, 2));
					}
					else
					{
						trace.TraceError(o.ge(-843014408), new object[]
						{
							current12.SecondaryAdminId,
							current12.Id
						});
						RaiseSchemaViolationImportErrorEvent(SeverityLevel.Error, farmSiteCollectionInfo.Url, farmSiteCollectionInfo.PersistentId, farmSiteCollectionInfo.Id);
					}
				}
				Guid siteAdminAclGuid = System.Guid.NewGuid();
				// With UseAclAnchors on, the ACL is attached to a newly written anchor. Otherwise
				// the target dictionary stays empty, and the ACL only reaches objects through
				// AdmAclId when the segment is imported.
				if (switcher.UseAclAnchors)
				{
					int key = bdm.WriteAclAnchor(mpItemName, o.ge(-843014475));
					siteAdminAclTargets.Add(key, siteAdminAclGuid);
				}
				siteAdminAcls.Add(siteAdminAclGuid, confRepSecurityValue2);
				bdm.WriteSecurity(siteAdminAclTargets, siteAdminAcls, new int[0]);
				// The guid is kept even if both admins are unresolved, so
				// ImportSiteCollectionObjects can always refill and attach this ACL.
				farmSiteCollectionInfo.AdmAclId = siteAdminAclGuid;
				// A lock ACL is made only for a known lock status, with the status's enum value as
				// its single entry value; LockAclId stays null otherwise.
				if (current12.LockStatus != Snapshot.Entity.Enums.LockStatus.Unknown)
				{
					Dictionary<int, Guid> lockAclTargets = new Dictionary<int, Guid>();
					Dictionary<Guid, IConfRepSecurityValue2> lockAcls = new Dictionary<Guid, IConfRepSecurityValue2>();
					confRepSecurityValue2 = new ConfRepSecurityValue2((int)ConfRepACLType.SiteCollectionLock, true, new IConfRepSecurityEntry[0]);
					confRepSecurityValue2.SecurityEntries.Add(new ConfRepSecurityEntry(System.Guid.Empty, (int)current12.LockStatus));
					Guid lockAclGuid = System.Guid.NewGuid();
					if (switcher.UseAclAnchors)
					{
						int key2 = bdm.WriteAclAnchor(mpItemName, o.ge(-843014475));
						lockAclTargets.Add(key2, lockAclGuid);
					}
					lockAcls.Add(lockAclGuid, confRepSecurityValue2);
					bdm.WriteSecurity(lockAclTargets, lockAcls, new int[0]);
					farmSiteCollectionInfo.LockAclId = new Guid?(lockAclGuid);
				}
			}
			// Maps snapshot permission policy id to repository object id; each policy is written
			// under its web application.
			Dictionary<int, int> permissionPolicyIds = new Dictionary<int, int>();
			foreach (PermissionPolicy current13 in commonSnapshotReader.GetPolicyProvider())
			{
				int webAppId = webApps[current13.WebAppId].ObjectId;
				IConfRepObjectValue2 confRepObjectValue7 = foc.ConvertToConfObject(current13, webAppId);
				int value4 = bdm.Write(confRepObjectValue7, webAppId);
				permissionPolicyIds.Add(current13.Id, value4);
			}
			// Groups permission policy ids by user policy id. A repeated pair is reported and
			// skipped, so each list keeps only distinct ids in the order they were read.
			Dictionary<int, List<int>> userPolicyPermissions = new Dictionary<int, List<int>>();
			foreach (PrincipalPolicyPermission current14 in commonSnapshotReader.GetPrincipalPolicyPermissionProvider())
			{
				List<int> collection5;
				if (!userPolicyPermissions.TryGetValue(current14.UserPolicy, out collection5))
				{
					collection5 = new List<int>();
					userPolicyPermissions.Add(current14.UserPolicy, collection5);
				}
				if (!collection5.Contains(current14.PermissionPolicy))
				{
					collection5.Add(current14.PermissionPolicy);
				}
				else
				{
					trace.TraceError(o.ge(-843014791), new object[]
					{
						current14.PermissionPolicy,
						current14.UserPolicy
					});
					base.RaiseSchemaViolationImportErrorEvent(SeverityLevel.Error);
				}
			}
			anonymousPolicyAclIds = new Dictionary<int, List<Guid>>();
			// Runs over principalPolicies collected at the start, now that principals, web
			// applications and permission policies all exist.
			foreach (KeyValuePair<int, PrincipalPolicy> current15 in principalPolicies)
			{
				PrincipalPolicy value5 = current15.Value;
				int webAppId2 = webApps[value5.WebAppId].ObjectId;
				PrincipalInfo principalInfo7;
				if (!principalIdToInfoMap.TryGetValue(value5.PrincipalId, out principalInfo7))
				{
					trace.TraceError(o.ge(-843014855), new object[]
					{
						value5.PrincipalId,
						value5.Id
					});
					base.RaiseSchemaViolationImportErrorEvent(SeverityLevel.Error);
				}
				else
				{
					// The policy is written under its web application; principalNames is read with
					// an indexer, and a web application without zones gets an empty zone list.
					int commonObjectId = bdm.Write(foc.ConvertToConfObject(value5, webAppId2, principalInfo7.ObjectId, principalNames[value5.PrincipalId], webAppZones.TryGetValue(value5.WebAppId, out ICollection<Zone> policyZones) ? policyZones : new List<Zone>()), webAppId2);
					Dictionary<int, Guid> userPolicyAclTargets = new Dictionary<int, Guid>();
					Dictionary<Guid, IConfRepSecurityValue2> userPolicyAcls = new Dictionary<Guid, IConfRepSecurityValue2>();
					// One entry per permission policy of this user policy, each pairing the
					// principal's guid with the permission policy's object id. A policy with no
					// permissions gets an empty ACL, and an unknown permission policy id throws at
					// the indexer.
					confRepSecurityValue = new ConfRepSecurityValue2((int)ConfRepACLType.WebAppUserPolicy, true, new IConfRepSecurityEntry[0]);
					List<int> list;
					if (userPolicyPermissions.TryGetValue(current15.Key, out list))
					{
						foreach (int current16 in list)
						{
							confRepSecurityValue.SecurityEntries.Add(new ConfRepSecurityEntry(principalInfo7.ObjectGuid, permissionPolicyIds[current16]));
						}
					}
					Guid userPolicyAclGuid = System.Guid.NewGuid();
					userPolicyAcls.Add(userPolicyAclGuid, confRepSecurityValue);
					// The same ACL is attached to both the policy object and its web application
					// object, and its guid is also recorded for the site collections of that web
					// application.
					userPolicyAclTargets.Add(commonObjectId, userPolicyAclGuid);
					userPolicyAclTargets.Add(webAppId2, userPolicyAclGuid);
					bdm.WriteSecurity(userPolicyAclTargets, userPolicyAcls, new int[0]);
					List<Guid> collection6;
					if (!webAppPolicyAclIds.TryGetValue(value5.WebAppId, out collection6))
					{
						collection6 = new List<Guid>();
						webAppPolicyAclIds.Add(value5.WebAppId, collection6);
					}
					collection6.Add(userPolicyAclGuid);
				}
			}
			// Anonymous policies follow the same pattern, with Guid.Empty and the policy's enum
			// value as the single entry.
			foreach (Anonymous current17 in commonSnapshotReader.GetAnonymousPolicyProvider())
			{
				int webAppId3 = webApps[current17.WebAppId].ObjectId;
				IConfRepObjectValue2 confRepObjectValue8 = foc.ConvertToConfObject(current17, webAppId3, webAppZones.TryGetValue(current17.WebAppId, out ICollection<Zone> anonymousZones) ? anonymousZones : new List<Zone>());
				int commonObjectId2 = bdm.Write(confRepObjectValue8, webAppId3);
				Dictionary<int, Guid> anonymousAclTargets = new Dictionary<int, Guid>();
				Dictionary<Guid, IConfRepSecurityValue2> anonymousAcls = new Dictionary<Guid, IConfRepSecurityValue2>();
				confRepSecurityValue = new ConfRepSecurityValue2((int)ConfRepACLType.AnonymousPolicy, true, new IConfRepSecurityEntry[0]);
				confRepSecurityValue.SecurityEntries.Add(new ConfRepSecurityEntry(System.Guid.Empty, (int)current17.Policy));
				Guid anonymousAclGuid = System.Guid.NewGuid();
				anonymousAcls.Add(anonymousAclGuid, confRepSecurityValue);
				anonymousAclTargets.Add(commonObjectId2, anonymousAclGuid);
				anonymousAclTargets.Add(webAppId3, anonymousAclGuid);
				bdm.WriteSecurity(anonymousAclTargets, anonymousAcls, new int[0]);
				List<Guid> collection7;
				if (!anonymousPolicyAclIds.TryGetValue(current17.WebAppId, out collection7))
				{
					collection7 = new List<Guid>();
					anonymousPolicyAclIds.Add(current17.WebAppId, collection7);
				}
				collection7.Add(anonymousAclGuid);
			}
		}

		/// <summary>
		/// Imports one site collection segment. Admins come first, then objects with their local
		/// ids, then site groups and users, then object permissions, ACL inheritance, shared ACLs,
		/// group memberships and optional risk data.
		/// </summary>
		protected override void ImportSiteCollectionObjects(ISegmentInfo segment)
		{
			FarmSiteCollectionInfo farmSiteCollectionInfo = siteCollections[segment];
			// Collects, in order, the web application's user permissions, pool admin, user policy
			// and anonymous ACLs, then the site collection's admin and lock ACLs; all of them are
			// later written to every object in the segment.
			List<Guid> siteCollectionAclIds = new List<Guid>();
			WebAppInfo webAppInfo = webApps[farmSiteCollectionInfo.WebAppId];
			siteCollectionAclIds.Add(webAppInfo.UserPermissionsAclId);
			if (webAppInfo.PoolAdmAclId.HasValue)
			{
				siteCollectionAclIds.Add(webAppInfo.PoolAdmAclId.Value);
			}
			if (webAppPolicyAclIds.TryGetValue(farmSiteCollectionInfo.WebAppId, out List<Guid> userPolicyAclIds))
			{
				siteCollectionAclIds.AddRange(userPolicyAclIds);
			}
			if (anonymousPolicyAclIds.TryGetValue(farmSiteCollectionInfo.WebAppId, out List<Guid> anonymousAclIds))
			{
				siteCollectionAclIds.AddRange(anonymousAclIds);
			}
			siteCollectionAclIds.Add(farmSiteCollectionInfo.AdmAclId);
			if (farmSiteCollectionInfo.LockAclId.HasValue)
			{
				siteCollectionAclIds.Add(farmSiteCollectionInfo.LockAclId.Value);
			}

			// objectAclIds maps repository object id to ACL guid, and newAcls holds only the ACL
			// values that have not been written before.
			Dictionary<int, Guid> objectAclIds = new Dictionary<int, Guid>();
			Dictionary<Guid, IConfRepSecurityValue2> newAcls = new Dictionary<Guid, IConfRepSecurityValue2>();
			// localIds maps snapshot object id to repository id, and parentObjectIds maps
			// repository id to parent repository id for the ACL inheritance walk.
			Dictionary<int, int> localIds = new Dictionary<int, int>();
			Dictionary<int, int> parentObjectIds = new Dictionary<int, int>();
			// hashSet holds snapshot ids already written in this segment; hashSet2 holds parent
			// ids that were referenced but have not yet been written.
			HashSet<int> hashSet = new HashSet<int>();
			HashSet<int> hashSet2 = new HashSet<int>();

			string computerName = farmSiteCollectionInfo.ConfObjectComputerName;
			int segmentId = farmSiteCollectionInfo.Id;
			Guid admAclId = farmSiteCollectionInfo.AdmAclId;
			int objectId = farmSiteCollectionInfo.ObjectId;
			int rootSiteId = farmSiteCollectionInfo.RootSiteId;

			ISiteCollectionSnapshotReader siteCollectionSnapshotReader = snapshotReader.GetSiteCollectionSnapshotReader(segmentId);
			// The administrators are copied into a list because they are used twice: for the admin
			// ACL and for the admin list property.
			List<Administrator> list = new List<Administrator>(siteCollectionSnapshotReader.GetAdministratorProvider());
			ConfRepSecurityValue2 confRepSecurityValue = new ConfRepSecurityValue2((int)ConfRepACLType.SiteCollectionAdmins, true, new IConfRepSecurityEntry[0]);
			foreach (Administrator current in list)
			{
				if (principalIdToInfoMap.TryGetValue(current.PrincipalId, out PrincipalInfo rhs))
				{
					confRepSecurityValue.SecurityEntries.Add(new ConfRepSecurityEntry(rhs.ObjectGuid, 0));
				}
				else
				{
					trace.TraceError(o.ge(-843014698), new object[]
					{
						current.PrincipalId,
						segmentId
					});
					RaiseSchemaViolationImportErrorEvent(SeverityLevel.Error, farmSiteCollectionInfo.Url, farmSiteCollectionInfo.PersistentId, farmSiteCollectionInfo.Id);
				}
			}
			// Fills the admin ACL whose guid was reserved in the shared pass, giving each resolved
			// administrator the entry value 0.
			bdm.WriteSecurity(new Dictionary<Guid, IConfRepSecurityValue2>
			{
				{
					admAclId,
					confRepSecurityValue
				}
			}, true);
			IList<IConfRepObjectPropertyValue> propertyList = foc.ConvertSiteCollectionAdminList(segmentId, list, principalIdToInfoMap);
			bdm.AddObjectData(objectId, new ConfRepObjectValue2(null, propertyList, new IConfRepSecurityValue2[0]));
			Dictionary<int, IConfRepSecurityValue2> uniqueAcls = new Dictionary<int, IConfRepSecurityValue2>();
			foreach (SPObject current2 in siteCollectionSnapshotReader.GetObjectProvider())
			{
				ObjectIdInfo objectIdInfo;
				// An object first met as some other object's parent reuses the local id it got
				// then; any other object gets a new one.
				if (localIds.TryGetValue(current2.Id, out int objectLocalId))
				{
					objectIdInfo = new ObjectIdInfo(objectLocalId);
				}
				else
				{
					objectIdInfo = new ObjectIdInfo(IdSourceType.Increment);
				}
				// Once the object itself arrives, it is no longer a missing parent.
				hashSet2.Remove(current2.Id);
				ObjectIdInfo objectIdInfo2;
				// A parent already in localIds is passed by its id; the root site's parent is
				// passed as a reference to the site collection; any other unseen parent gets a new
				// local id and is held as missing until it turns up itself.
				if (localIds.TryGetValue(current2.ParentId, out int parentLocalId))
				{
					objectIdInfo2 = new ObjectIdInfo(parentLocalId);
				}
				else if (current2.Id == rootSiteId)
				{
					objectIdInfo2 = new ObjectIdInfo(IdSourceType.None);
				}
				else
				{
					objectIdInfo2 = new ObjectIdInfo(IdSourceType.Increment);
					if (!hashSet2.Contains(current2.ParentId))
					{
						hashSet2.Add(current2.ParentId);
					}
				}
				// Linked is true only when the parent was already written earlier in this segment.
				bool isLinked = hashSet.Contains(current2.ParentId);
				WriteResult writeResult = bdm.Write(scc.ConvertToConfObject(current2, farmSiteCollectionInfo.Url, objectId, computerName), objectIdInfo, objectIdInfo2, isLinked);
				hashSet.Add(current2.Id);
				// Local ids are only added when first assigned; a second Add for the same snapshot
				// id would throw, so ids found in localIds are never added again.
				if (objectIdInfo.IdSource == IdSourceType.Increment)
				{
					localIds.Add(current2.Id, writeResult.Id);
				}
				if (objectIdInfo2.IdSource == IdSourceType.Increment)
				{
					localIds.Add(current2.ParentId, writeResult.ParentId.Value);
				}
				// The root site has no parent entry, so inheritance walks end at it.
				if (objectIdInfo2.IdSource != IdSourceType.None)
				{
					parentObjectIds.Add(writeResult.Id, writeResult.ParentId.Value);
				}
				// An object with unique permissions gets an empty ACL here, which the group and
				// principal permission loops then fill.
				if (current2.HasUniquePermissions)
				{
					uniqueAcls.Add(writeResult.Id, new ConfRepSecurityValue2((int)ConfRepACLType.SpObjectPermissionLevel, false, new IConfRepSecurityEntry[0]));
				}
			}
			// Parents that never arrived are written as placeholder objects under the local id
			// given to them, and each is raised as a warning.
			foreach (int current3 in hashSet2)
			{
				bdm.Write(localIds[current3], scc.ConvertUnknownParentToConfObject(current3, segmentId, objectId, computerName));
				trace.TraceError(o.ge(-843014758), new object[]
				{
					current3,
					segmentId
				});
				RaiseImportErrorEvent(SeverityLevel.Warning, new MissingParentException(farmSiteCollectionInfo.Url, farmSiteCollectionInfo.PersistentId, farmSiteCollectionInfo.Id));
			}
			// Site groups are keyed by snapshot group id. A duplicate id is reported, yet its
			// object is still written and entered in principalObjectIdToInfoMap.
			Dictionary<int, PrincipalInfo> siteGroups = new Dictionary<int, PrincipalInfo>();
			foreach (SPGroup current4 in siteCollectionSnapshotReader.GetGroupProvider())
			{
				IConfRepObjectValue2 confRepObjectValue = scc.ConvertToConfObject(current4, objectId, computerName);
				int groupObjectId = bdm.Write(confRepObjectValue);
				PrincipalInfo value = new PrincipalInfo(current4.Id, false)
				{
					ObjectId = groupObjectId,
					ObjectGuid = new Guid(((IConfRepObject)confRepObjectValue.ConfRepObject).ObjectGUID)
				};
				if (!siteGroups.ContainsKey(current4.Id))
				{
					siteGroups.Add(current4.Id, value);
				}
				else
				{
					trace.TraceError(o.ge(-843015054), new object[]
					{
						current4.Id,
						segmentId
					});
					RaiseSchemaViolationImportErrorEvent(SeverityLevel.Error, farmSiteCollectionInfo.Url, farmSiteCollectionInfo.PersistentId, farmSiteCollectionInfo.Id);
				}
				// principalObjectIdToInfoMap.Add throws if the same repository object id is added
				// twice.
				principalObjectIdToInfoMap.Add(groupObjectId, value);
			}
			// Site users are kept apart from farm principals and are only consulted after the farm
			// principal map fails.
			Dictionary<int, PrincipalInfo> siteUsers = new Dictionary<int, PrincipalInfo>();
			foreach (SPUser current5 in siteCollectionSnapshotReader.GetUserProvider())
			{
				IConfRepObjectValue2 confRepObjectValue2 = scc.ConvertToConfObject(current5, objectId, computerName);
				int userObjectId = bdm.Write(confRepObjectValue2);
				PrincipalInfo value2 = new PrincipalInfo(current5.Id, true)
				{
					ObjectId = userObjectId,
					ObjectGuid = new Guid(((IConfRepObject)confRepObjectValue2.ConfRepObject).ObjectGUID)
				};
				if (!siteUsers.ContainsKey(current5.Id))
				{
					siteUsers.Add(current5.Id, value2);
				}
				else
				{
					trace.TraceError(o.ge(-843015098), new object[]
					{
						current5.Id,
						segmentId
					});
					RaiseSchemaViolationImportErrorEvent(SeverityLevel.Error, farmSiteCollectionInfo.Url, farmSiteCollectionInfo.PersistentId, farmSiteCollectionInfo.Id);
				}
				principalObjectIdToInfoMap.Add(userObjectId, value2);
			}
			foreach (SPGroupPermission current6 in siteCollectionSnapshotReader.GetGroupPermissionProvider())
			{
				// The localIds indexer throws for an object that was never seen; permissions on
				// objects without unique permissions are ignored.
				if (uniqueAcls.TryGetValue(localIds[current6.SpObjectId], out IConfRepSecurityValue2 confRepSecurityValue2))
				{
					if (siteGroups.TryGetValue(current6.SpGroupId, out PrincipalInfo principalInfo))
					{
						confRepSecurityValue2.SecurityEntries.Add(new ConfRepSecurityEntry(principalInfo.ObjectGuid, permissionLevelIdMap[current6.SpLevelId]));
					}
					else
					{
						trace.TraceError(o.ge(-843015141), new object[]
						{
							current6.SpGroupId,
							segmentId
						});
						RaiseSchemaViolationImportErrorEvent(SeverityLevel.Error, farmSiteCollectionInfo.Url, farmSiteCollectionInfo.PersistentId, farmSiteCollectionInfo.Id);
					}
				}
			}
			foreach (PrincipalPermissions current7 in siteCollectionSnapshotReader.GetPrincipalPermissionsProvider())
			{
				// A principal is looked up among farm principals first, then site users; site
				// groups are not searched here.
				if (uniqueAcls.TryGetValue(localIds[current7.SpObjectId], out IConfRepSecurityValue2 confRepSecurityValue3))
				{
					if (principalIdToInfoMap.TryGetValue(current7.PrincipalId, out PrincipalInfo principalInfo2))
					{
						confRepSecurityValue3.SecurityEntries.Add(new ConfRepSecurityEntry(principalInfo2.ObjectGuid, permissionLevelIdMap[current7.LevelId]));
					}
					else if (siteUsers.TryGetValue(current7.PrincipalId, out principalInfo2))
					{
						confRepSecurityValue3.SecurityEntries.Add(new ConfRepSecurityEntry(principalInfo2.ObjectGuid, permissionLevelIdMap[current7.LevelId]));
					}
					else
					{
						trace.TraceError(o.ge(-843014949), new object[]
						{
							current7.PrincipalId,
							segmentId
						});
						RaiseSchemaViolationImportErrorEvent(SeverityLevel.Error, farmSiteCollectionInfo.Url, farmSiteCollectionInfo.PersistentId, farmSiteCollectionInfo.Id);
					}
				}
			}
			foreach (KeyValuePair<int, IConfRepSecurityValue2> current8 in uniqueAcls)
			{
				// Value lists that aclIdMap treats as equal share one ACL id, and only the first
				// one is added to newAcls to be written; the others just point at it.
				if (!aclIdMap.TryGetValue(current8.Value, out Guid value3))
				{
					value3 = System.Guid.NewGuid();
					aclIdMap.Add(current8.Value, value3);
					newAcls.Add(value3, current8.Value);
				}
				// Every object with unique permissions now has an ACL guid, either new or shared
				// with an equal value.
				objectAclIds.Add(current8.Key, value3);
			}
			foreach (KeyValuePair<int, int> current9 in localIds)
			{
				// For example, object 10 with parent 7, whose parent 3 has a unique ACL G: 10 and
				// 7 are queued, 3 is found, and both get G. An object that has its own ACL finds
				// itself at once and adds nothing.
				int ancestorId = current9.Value;
				LinkedList<int> linkedList = new LinkedList<int>();
				// The walk stops at the first ancestor found in objectAclIds, so objects added
				// earlier in this loop act as shortcuts for later chains; an object with no such
				// ancestor is left out of objectAclIds.
				do
				{
					if (objectAclIds.TryGetValue(ancestorId, out Guid value4))
					{
						foreach (int current10 in linkedList)
						{
							objectAclIds.Add(current10, value4);
						}
						break;
					}
					linkedList.AddLast(ancestorId);
				}
				while (parentObjectIds.TryGetValue(ancestorId, out ancestorId));
			}
			// Any object whose whole parent chain holds no ACL stays out of objectAclIds, so the
			// shortfall in count is the number of objects left without permissions.
			if (objectAclIds.Count < localIds.Count)
			{
				trace.TraceError(o.ge(-843015018), new object[]
				{
					localIds.Count - objectAclIds.Count,
					segmentId
				});
				RaiseSchemaViolationImportErrorEvent(SeverityLevel.Error, farmSiteCollectionInfo.Url, farmSiteCollectionInfo.PersistentId, farmSiteCollectionInfo.Id);
			}
			// uniqueAcls.Keys lists the objects whose own permissions are written in this call.
			bdm.WriteSecurity(objectAclIds, newAcls, uniqueAcls.Keys);
			// The admin and lock ACLs of the site collection and the ACLs of its web application
			// are written to every object in it, along with the object's own permissions.
			foreach (Guid current11 in siteCollectionAclIds)
			{
				Dictionary<int, Guid> sharedAclTargets = new Dictionary<int, Guid>();
				foreach (KeyValuePair<int, int> current12 in localIds)
				{
					sharedAclTargets.Add(current12.Value, current11);
				}
				bdm.WriteSecurity(sharedAclTargets, new Dictionary<Guid, IConfRepSecurityValue2>(), new int[0]);
			}
			// The member resolves from farm principals, then site users, and the group must be a
			// site group; the link is recorded by repository object ids.
			foreach (SPGroupMembership current13 in siteCollectionSnapshotReader.GetGroupMembershipProvider())
			{
				int objectId2;
				if (principalIdToInfoMap.TryGetValue(current13.PrincipalId, out PrincipalInfo principalInfo3))
				{
					objectId2 = principalInfo3.ObjectId;
				}
				else
				{
					if (!siteUsers.TryGetValue(current13.PrincipalId, out principalInfo3))
					{
						trace.TraceError(o.ge(-842996886), new object[]
						{
							current13.PrincipalId,
							segmentId
						});
						RaiseSchemaViolationImportErrorEvent(SeverityLevel.Error, farmSiteCollectionInfo.Url, farmSiteCollectionInfo.PersistentId, farmSiteCollectionInfo.Id);
						continue;
					}
					objectId2 = principalInfo3.ObjectId;
				}
				if (siteGroups.TryGetValue(current13.SpGroupId, out principalInfo3))
				{
					int objectId3 = principalInfo3.ObjectId;
					mbag.AddMemberOfSpGroup(objectId2, objectId3);
				}
				else
				{
					trace.TraceError(o.ge(-842996955), new object[]
					{
						current13.SpGroupId,
						segmentId
					});
					RaiseSchemaViolationImportErrorEvent(SeverityLevel.Error, farmSiteCollectionInfo.Url, farmSiteCollectionInfo.PersistentId, farmSiteCollectionInfo.Id);
				}
			}
			// Risk data is written only when enabled: objects shared with everyone, anonymously
			// shared sites and two site-collection metrics, each with its own fixed code.
			if (base.ImportRiskAssessmentData)
			{
				foreach (int current14 in siteCollectionSnapshotReader.GetEveryoneSharedObjectsProvider())
				{
					if (!localIds.TryGetValue(current14, out int objectId4))
					{
						trace.TraceError(o.ge(-842996766), new object[]
						{
							current14,
							segmentId
						});
						RaiseSchemaViolationImportErrorEvent(SeverityLevel.Error, farmSiteCollectionInfo.Url, farmSiteCollectionInfo.PersistentId, farmSiteCollectionInfo.Id);
					}
					else
					{
						bdm.WriteRiskAssesmentData(3, objectId4);
					}
				}
				foreach (int current15 in siteCollectionSnapshotReader.GetAnonymousSharedSitesProvider())
				{
					if (!localIds.TryGetValue(current15, out int objectId5))
					{
						trace.TraceError(o.ge(-842996853), new object[]
						{
							current15,
							segmentId
						});
						RaiseSchemaViolationImportErrorEvent(SeverityLevel.Error, farmSiteCollectionInfo.Url, farmSiteCollectionInfo.PersistentId, farmSiteCollectionInfo.Id);
					}
					else
					{
						bdm.WriteRiskAssesmentData(2, objectId5);
					}
				}
				// The metric flags are recorded on the site collection object itself, not on its
				// children.
				SiteCollectionMetrics siteCollectionMetrics = siteCollectionSnapshotReader.GetMetricProvider().Get();
				if (siteCollectionMetrics.ShareByLinkEnabled)
				{
					bdm.WriteRiskAssesmentData(1, objectId);
				}
				if (siteCollectionMetrics.HasBreakInheritance)
				{
					bdm.WriteRiskAssesmentData(4, objectId);
				}
			}
		}

		/// <summary>
		/// Traces the failing site collection's id, url and exception.
		/// </summary>
		protected override void OnScImportError(ISegmentInfo segment, Exception exception)
		{
			FarmSiteCollectionInfo farmSiteCollectionInfo = siteCollections[segment];
			trace.TraceError(o.ge(-843014908), new object[]
			{
				farmSiteCollectionInfo.Id,
				farmSiteCollectionInfo.Url,
				exception
			});
		}

		/// <summary>
		/// Returns the live key collection of siteCollections, so it is complete only after
		/// ImportSharedScopeObjects has run.
		/// </summary>
		protected override ICollection<ISegmentInfo> GetSiteCollections()
		{
			return siteCollections.Keys;
		}

		/// <summary>
		/// Wraps the original exception with the site collection's url, persistent id and snapshot
		/// id.
		/// </summary>
		protected override Exception CreateSiteCollectionImportException(ISegmentInfo segment, Exception originalException)
		{
			FarmSiteCollectionInfo farmSiteCollectionInfo = siteCollections[segment];
			return new SiteCollectionImportException(farmSiteCollectionInfo.Url, farmSiteCollectionInfo.PersistentId, farmSiteCollectionInfo.Id, originalException);
		}
		#endregion Protected Methods

		#region Private Methods
		/// <summary>
		/// Directory groups count as groups; every other principal type is treated as a user.
		/// </summary>
		private static bool IsGroupPrincipal(Ellavan.Spa.Sit.Snapshot.Entity.Enums.PrincipalType principalType)
		{
			// The snapshot keeps both kinds of directory group (security and distribution) as AdGroup.
			return principalType == Ellavan.Spa.Sit.Snapshot.Entity.Enums.PrincipalType.AdGroup;
		}

		/// <summary>
		/// An overload that ties the schema violation to a site collection's url, persistent guid
		/// and id.
		/// </summary>
		protected void RaiseSchemaViolationImportErrorEvent(SeverityLevel severity, string url, Guid guid, int id)
		{
			RaiseImportErrorEvent(severity, new SnapshotSchemaViolationException(url, guid, id));
		}
		#endregion Private Methods

		#region Protected Classes
		/// <summary>
		/// Site collection info that also serves as a segment; its segment id string and the
		/// computer name given to converted objects are both the persistent guid's string form.
		/// </summary>
		protected class FarmSiteCollectionInfo : SpImporter.SiteCollectionInfo, ISegmentInfo
		{
			private readonly Guid persistentId;

			private readonly int webAppId;

			public FarmSiteCollectionInfo(int id, string url, Guid persistentId, int rootId, int webAppId) : base(id, url, rootId)
			{
				this.persistentId = persistentId;
				this.webAppId = webAppId;
			}

			public System.Guid PersistentId
			{
				get
				{
					return this.persistentId;
				}
			}

			public override string SegmentIdString
			{
				get
				{
					return PersistentId.ToString();
				}
			}

			public string ConfObjectComputerName
			{
				get
				{
					return this.SegmentIdString;
				}
			}

			public int WebAppId
			{
				get
				{
					return this.webAppId;
				}
			}
		}

		/// <summary>
		/// Per web application state from the shared pass: the repository object id and the ACL
		/// guids that are later spread to its site collections.
		/// </summary>
		protected class WebAppInfo
		{
			private readonly int id;

			private int objectId;

			private System.Guid userPermissionsAclId;

			/// <summary>
			/// Null when the web application has no managed principal, or when that principal could
			/// not be resolved.
			/// </summary>
			private Guid? poolAdmAclId;

			public WebAppInfo(int id)
			{
				this.id = id;
			}

			public int Id
			{
				get
				{
					return this.id;
				}
			}

			public int ObjectId
			{
				get
				{
					return this.objectId;
				}
				set
				{
					this.objectId = value;
				}
			}

			public System.Guid UserPermissionsAclId
			{
				get
				{
					return this.userPermissionsAclId;
				}
				set
				{
					this.userPermissionsAclId = value;
				}
			}

			public System.Guid? PoolAdmAclId
			{
				get
				{
					return this.poolAdmAclId;
				}
				set
				{
					this.poolAdmAclId = value;
				}
			}
		}
		#endregion Protected Classes
	}
}
