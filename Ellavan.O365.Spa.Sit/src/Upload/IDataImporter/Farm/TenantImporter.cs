// Written from its callers (FullTenantImporter / IncrementalTenantImporter set its converters and
// hand it a switcher; TenantItemSnapshotImport sets ImportRiskAssessmentData, subscribes to
// ImportErrorEvent and calls Import) and from its on-premises twin, 147's FarmImporter, over this
// part's snapshot (tenant, principals, memberships, levels, site collections; per site collection
// its objects, groups, permissions and group memberships) and converters.
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Upload.DataBase.ConfRep;
using Ellavan.Common.SitLib.Upload.Importer;
using Ellavan.Common.SitLib.Upload.Importer.Common;
using Ellavan.Common.SitLib.Upload.Importer.Farm;
using Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting;
using Ellavan.Common.SitLib.Utils;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.O365.Spa.Sit.Snapshot.Reader;
using Ellavan.O365.Spa.Sit.Upload.DataBase.ConfRep;
using Ellavan.Spa.Common.Sit.Upload.Importer.Farm;
using PrincipalType = Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums.PrincipalType;
using LockStatus = Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums.LockStatus;

namespace Ellavan.O365.Spa.Sit.Upload.Importer.Farm
{
    internal abstract class TenantImporter : SpImporter
    {
        protected TenantObjectsConverter TenantObjectCnvt;
        protected SiteCollectionConverter ScObjectCnvt;

        private readonly SnapshotRiskReader snapshotReader;
        private readonly DateTime startSnapshotTime;
        private readonly Dictionary<ISegmentInfo, TenantSiteCollectionInfo> siteCollections = new Dictionary<ISegmentInfo, TenantSiteCollectionInfo>();

        protected TenantImporter(string dataFolder, BulkDataManager dbManager, ImportStateSwitcher switcher, SnapshotRiskReader snapshotReader,
            DateTime startSnapshotTime, ICancellationToken token, ITraceLogger logger)
            : base(dataFolder, dbManager, switcher, token, logger)
        {
            this.snapshotReader = snapshotReader;
            this.startSnapshotTime = startSnapshotTime;
        }

        /// <summary>
        /// Tenant-wide objects in dependency order: the tenant, its principals, their memberships,
        /// the permission levels, then the site collections with their admin and lock ACLs. Later
        /// steps look up the ids recorded by earlier ones.
        /// </summary>
        protected override void ImportSharedScopeObjects()
        {
            ICommonReader common = snapshotReader.GetCommonSnapshotReader();
            int tenantObjectId = bdm.Write(TenantObjectCnvt.ConvertToConfObject(common.GetTenant()));

            foreach (Principal principal in common.GetPrincipals())
            {
                IConfRepObjectValue2 value = TenantObjectCnvt.ConvertToConfObject(principal, tenantObjectId);
                int objectId = bdm.Write(value, tenantObjectId);
                if (principalIdToInfoMap.ContainsKey(principal.Id))
                {
                    trace.TraceError("Principal with id '{0}' is repeated in the snapshot.", principal.Id);
                    RaiseSchemaViolationImportErrorEvent(SeverityLevel.Error);
                    continue;
                }
                var info = new PrincipalInfo(principal.Id, !IsGroupPrincipal(principal.Type))
                {
                    ObjectId = objectId,
                    ObjectGuid = new Guid(((IConfRepObject)value.ConfRepObject).ObjectGUID)
                };
                principalIdToInfoMap.Add(principal.Id, info);
                principalObjectIdToInfoMap.Add(objectId, info);
            }

            foreach (TransitPrincipal transit in common.GetTransitPrincipals())
            {
                if (principalIdToInfoMap.TryGetValue(transit.PrincipalId, out PrincipalInfo info) && !principalIdToInfoMap.ContainsKey(transit.TransitId))
                    principalIdToInfoMap.Add(transit.TransitId, info);
                else
                {
                    trace.TraceError("Transit principal '{0}' of principal '{1}' cannot be mapped.", transit.TransitId, transit.PrincipalId);
                    RaiseSchemaViolationImportErrorEvent(SeverityLevel.Error);
                }
            }

            foreach (PrincipalMembership membership in common.GetPrincipalMemberships())
            {
                if (principalIdToInfoMap.TryGetValue(membership.ChildId, out PrincipalInfo child)
                    && principalIdToInfoMap.TryGetValue(membership.ParentId, out PrincipalInfo parent))
                {
                    mbag.AddMemberOf(child.ObjectId, parent.ObjectId);
                }
                else
                {
                    trace.TraceError("Membership of principal '{0}' in '{1}' names an unknown principal.", membership.ChildId, membership.ParentId);
                    RaiseSchemaViolationImportErrorEvent(SeverityLevel.Error);
                }
            }

            foreach (Level level in common.GetLevels())
            {
                int levelObjectId = bdm.Write(TenantObjectCnvt.ConvertToConfObject(level, tenantObjectId), tenantObjectId);
                permissionLevelIdMap[level.Id] = levelObjectId;
            }

            foreach (SiteCollection siteCollection in common.GetSiteCollections())
            {
                int scObjectId = bdm.Write(TenantObjectCnvt.ConvertToConfObject(siteCollection, siteCollection.Id), tenantObjectId);
                var scInfo = new TenantSiteCollectionInfo(siteCollection.Id, siteCollection.Url, siteCollection.SharePointOnlineId, siteCollection.RootSiteId)
                {
                    ObjectId = scObjectId
                };
                siteCollections.Add(scInfo, scInfo);
                scInfo.AdmAclId = WriteSiteCollectionAcl(ConfRepACLType.SiteCollectionAdmins, new IConfRepSecurityEntry[0]);
                if (siteCollection.LockStatus != LockStatus.Unknown)
                {
                    scInfo.LockAclId = WriteSiteCollectionAcl(ConfRepACLType.SiteCollectionLock,
                        new IConfRepSecurityEntry[] { new ConfRepSecurityEntry(Guid.Empty, (int)siteCollection.LockStatus) });
                }
            }
        }

        private Guid WriteSiteCollectionAcl(ConfRepACLType type, IConfRepSecurityEntry[] entries)
        {
            var acl = new ConfRepSecurityValue2((int)type, true, new IConfRepSecurityEntry[0]);
            foreach (IConfRepSecurityEntry entry in entries)
                acl.SecurityEntries.Add(entry);
            Guid aclId = Guid.NewGuid();
            var objectToAcl = new Dictionary<int, Guid>();
            // With ACL anchors the ACL is tied to an anchor row; without them it is applied to the
            // objects later, by id.
            if (switcher.UseAclAnchors)
                objectToAcl.Add(bdm.WriteAclAnchor(mpItemName, ConfObjectConverter.TenantMetadataComputerName), aclId);
            bdm.WriteSecurity(objectToAcl, new Dictionary<Guid, IConfRepSecurityValue2> { { aclId, acl } }, new int[0]);
            return aclId;
        }

        /// <summary>
        /// One site collection: its administrators, its objects linked to their parents (a parent
        /// never seen gets a placeholder and a warning), its groups, the permissions of objects
        /// that break inheritance (the others inherit their parent's ACL), and group memberships.
        /// </summary>
        protected override void ImportSiteCollectionObjects(ISegmentInfo segment)
        {
            TenantSiteCollectionInfo sc = siteCollections[segment];
            ISiteCollectionReader reader = snapshotReader.GetSiteCollectionSnapshotReader(sc.Id);
            string computer = sc.ConfObjectComputerName;

            List<int> admins = reader.GetAdministrators().ToList();
            var adminAcl = new ConfRepSecurityValue2((int)ConfRepACLType.SiteCollectionAdmins, true, new IConfRepSecurityEntry[0]);
            foreach (int adminId in admins)
            {
                if (principalIdToInfoMap.TryGetValue(adminId, out PrincipalInfo admin))
                    adminAcl.SecurityEntries.Add(new ConfRepSecurityEntry(admin.ObjectGuid, ScAdminAceRef));
                else
                    RaiseScSchemaViolation(sc, "Administrator '{0}' of site collection '{1}' is not a known principal.", adminId);
            }
            bdm.WriteSecurity(new Dictionary<Guid, IConfRepSecurityValue2> { { sc.AdmAclId, adminAcl } }, true);
            bdm.AddObjectData(sc.ObjectId, new ConfRepObjectValue2(null, TenantObjectCnvt.ConvertSiteCollectionAdminList(sc.Id, admins, principalIdToInfoMap), new IConfRepSecurityValue2[0]));

            var localIds = new Dictionary<int, int>();
            var parentObjectIds = new Dictionary<int, int>();
            var written = new HashSet<int>();
            var missingParents = new HashSet<int>();
            var uniqueAcls = new Dictionary<int, IConfRepSecurityValue2>();
            foreach (SpoObject spoObject in reader.GetSpoObjects())
            {
                ObjectIdInfo idInfo = localIds.TryGetValue(spoObject.Id, out int knownId) ? new ObjectIdInfo(knownId) : new ObjectIdInfo(IdSourceType.Increment);
                missingParents.Remove(spoObject.Id);
                ObjectIdInfo parentInfo;
                if (localIds.TryGetValue(spoObject.ParentId, out int parentId))
                    parentInfo = new ObjectIdInfo(parentId);
                else if (spoObject.Id == sc.RootSiteId)
                    parentInfo = new ObjectIdInfo(IdSourceType.None);
                else
                {
                    parentInfo = new ObjectIdInfo(IdSourceType.Increment);
                    missingParents.Add(spoObject.ParentId);
                }
                WriteResult result = bdm.Write(ScObjectCnvt.ConvertToConfObject(spoObject, computer, false, sc.Id, sc.SegmentIdString),
                    idInfo, parentInfo, written.Contains(spoObject.ParentId));
                written.Add(spoObject.Id);
                if (idInfo.IdSource == IdSourceType.Increment)
                    localIds.Add(spoObject.Id, result.Id);
                if (parentInfo.IdSource == IdSourceType.Increment)
                    localIds.Add(spoObject.ParentId, result.ParentId.Value);
                if (parentInfo.IdSource != IdSourceType.None)
                    parentObjectIds.Add(result.Id, result.ParentId.Value);
                if (spoObject.HasUniquePermissions)
                    uniqueAcls.Add(result.Id, new ConfRepSecurityValue2((int)ConfRepACLType.SpObjectPermissionLevel, false, new IConfRepSecurityEntry[0]));
            }
            foreach (int missing in missingParents)
            {
                bdm.Write(localIds[missing], ScObjectCnvt.ConvertUnknownParentToConfObject(missing, sc.Id, sc.ObjectId, computer));
                trace.TraceError("Parent '{0}' is missing in site collection '{1}'.", missing, sc.Id);
                RaiseImportErrorEvent(SeverityLevel.Warning, new MissingParentException(sc.Url, sc.SegmentIdString, sc.Id));
            }

            var groups = new Dictionary<int, PrincipalInfo>();
            foreach (SpoGroup group in reader.GetSpoGroups())
            {
                IConfRepObjectValue2 value = ScObjectCnvt.ConvertToConfObject(group, sc.Id, computer);
                int groupObjectId = bdm.Write(value);
                var info = new PrincipalInfo(group.Id, false)
                {
                    ObjectId = groupObjectId,
                    ObjectGuid = new Guid(((IConfRepObject)value.ConfRepObject).ObjectGUID)
                };
                if (groups.ContainsKey(group.Id))
                    RaiseScSchemaViolation(sc, "Group '{0}' is repeated in site collection '{1}'.", group.Id);
                else
                    groups.Add(group.Id, info);
                principalObjectIdToInfoMap.Add(groupObjectId, info);
            }

            foreach (SpoGroupPermission permission in reader.GetSpoGroupPermissions())
            {
                if (localIds.TryGetValue(permission.SpoObjectId, out int objectId) && uniqueAcls.TryGetValue(objectId, out IConfRepSecurityValue2 acl))
                {
                    if (groups.TryGetValue(permission.SpoGroupId, out PrincipalInfo group) && permissionLevelIdMap.TryGetValue(permission.LevelId, out int levelObjectId))
                        acl.SecurityEntries.Add(new ConfRepSecurityEntry(group.ObjectGuid, levelObjectId));
                    else
                        RaiseScSchemaViolation(sc, "Permission of group '{0}' in site collection '{1}' cannot be mapped.", permission.SpoGroupId);
                }
            }
            foreach (PrincipalPermission permission in reader.GetPrincipalPermissions())
            {
                if (localIds.TryGetValue(permission.SpoObjectId, out int objectId) && uniqueAcls.TryGetValue(objectId, out IConfRepSecurityValue2 acl))
                {
                    if (principalIdToInfoMap.TryGetValue(permission.PrincipalId, out PrincipalInfo principal) && permissionLevelIdMap.TryGetValue(permission.LevelId, out int levelObjectId))
                        acl.SecurityEntries.Add(new ConfRepSecurityEntry(principal.ObjectGuid, levelObjectId));
                    else
                        RaiseScSchemaViolation(sc, "Permission of principal '{0}' in site collection '{1}' cannot be mapped.", permission.PrincipalId);
                }
            }

            // Equal ACLs share one id (aclIdMap); an object without its own ACL takes its nearest
            // ancestor's.
            var objectToAcl = new Dictionary<int, Guid>();
            var newAcls = new Dictionary<Guid, IConfRepSecurityValue2>();
            foreach (KeyValuePair<int, IConfRepSecurityValue2> pair in uniqueAcls)
            {
                if (!aclIdMap.TryGetValue(pair.Value, out Guid aclId))
                {
                    aclId = Guid.NewGuid();
                    aclIdMap.Add(pair.Value, aclId);
                    newAcls.Add(aclId, pair.Value);
                }
                objectToAcl.Add(pair.Key, aclId);
            }
            foreach (int objectId in localIds.Values)
            {
                var chain = new List<int>();
                int current = objectId;
                do
                {
                    if (objectToAcl.TryGetValue(current, out Guid inherited))
                    {
                        foreach (int child in chain)
                            objectToAcl[child] = inherited;
                        break;
                    }
                    chain.Add(current);
                }
                while (parentObjectIds.TryGetValue(current, out current));
            }
            bdm.WriteSecurity(objectToAcl, newAcls, uniqueAcls.Keys);

            var scAcls = new List<Guid> { sc.AdmAclId };
            if (sc.LockAclId.HasValue)
                scAcls.Add(sc.LockAclId.Value);
            foreach (Guid scAcl in scAcls)
                bdm.WriteSecurity(localIds.Values.Distinct().ToDictionary(id => id, id => scAcl), new Dictionary<Guid, IConfRepSecurityValue2>(), new int[0]);

            foreach (SpoGroupMembership membership in reader.GetSpoGroupMemberships())
            {
                if (principalIdToInfoMap.TryGetValue(membership.PrincipalId, out PrincipalInfo member) && groups.TryGetValue(membership.GroupId, out PrincipalInfo group))
                    mbag.AddMemberOfSpGroup(member.ObjectId, group.ObjectId);
                else
                    RaiseScSchemaViolation(sc, "Membership of principal '{0}' in site collection '{1}' cannot be mapped.", membership.PrincipalId);
            }
        }

        protected override ICollection<ISegmentInfo> GetSiteCollections()
        {
            return siteCollections.Keys;
        }

        protected override void OnScImportError(ISegmentInfo segment, Exception exception)
        {
            TenantSiteCollectionInfo sc = siteCollections[segment];
            trace.TraceError("Failed to import site collection '{0}' ({1}): {2}", sc.Id, sc.Url, exception);
        }

        protected override Exception CreateSiteCollectionImportException(ISegmentInfo segment, Exception exception)
        {
            TenantSiteCollectionInfo sc = siteCollections[segment];
            return new SiteCollectionImportException(sc.Url, sc.SegmentIdString, sc.Id, exception);
        }

        private void RaiseScSchemaViolation(TenantSiteCollectionInfo sc, string format, int id)
        {
            trace.TraceError(format, id, sc.Id);
            RaiseSchemaViolationImportErrorEvent(SeverityLevel.Error);
        }

        /// <summary>
        /// Whether a sharing link gives anonymous access (SiteCollectionConverter files flexible
        /// links by it): the anonymous link types do; a flexible link does when it does not track
        /// who uses it.
        /// </summary>
        internal static bool IsAnonymousAccess(Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums.SharingLinkType type, bool? trackable)
        {
            switch (type)
            {
                case Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums.SharingLinkType.AnonymousView:
                case Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums.SharingLinkType.AnonymousEdit:
                    return true;
                case Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums.SharingLinkType.Flexible:
                    return trackable == false;
                default:
                    return false;
            }
        }

        private static bool IsGroupPrincipal(PrincipalType type)
        {
            return type == PrincipalType.AadGroup || type == PrincipalType.CloudGroup;
        }

        protected class TenantSiteCollectionInfo : SiteCollectionInfo, ISegmentInfo
        {
            private readonly string sharePointOnlineId;

            public TenantSiteCollectionInfo(int id, string url, string sharePointOnlineId, int rootSiteId)
                : base(id, url, rootSiteId)
            {
                this.sharePointOnlineId = sharePointOnlineId;
            }

            public override string SegmentIdString => sharePointOnlineId;

            public string ConfObjectComputerName => SegmentIdString;
        }
    }
}
