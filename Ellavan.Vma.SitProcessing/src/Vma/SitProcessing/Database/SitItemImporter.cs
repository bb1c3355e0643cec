/*
 * Writes one analysed SIT snapshot into a BulkDataManager for the item named by mpItemName. The
 * public Import method runs its phases in a fixed order: privileges and role masks, roles, the
 * object tree with its memberships, effective user-group memberships, nested-set trees, and ACL
 * security. It then flushes and builds nested sets. Objects must be written before the later
 * phases, because writing them fills each SitObject's dbObjectId and dbObjectGuid, and role rows
 * must be filled before security because security entries carry SitRole.dbId. The cancellation
 * token is checked between phases, so a cancelled import stops before the flush.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Ellavan.Common.SitLib.Upload;
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.AuditCore.ConfigServer.SqlData;
using Ellavan.Common;
using Ellavan.Common.Compression;
using Ellavan.Common.SitLib.Management;
using Ellavan.Common.SitLib.Upload.DataBase.ConfRep;
using Ellavan.Common.SitLib.Upload.Importer;
using Ellavan.Common.SitLib.Upload.Importer.Farm;
using Ellavan.Common.SitLib.Upload.Search;
using Ellavan.Vma.AuditCore.Helpers;
using Ellavan.Vma.Common;
using Ellavan.Vma.Common.Logging;
using Ellavan.Vma.SitProcessing.Snapshot;
using Ellavan.Vma.SitProcessing.Util;

namespace Ellavan.Vma.SitProcessing.Database
{
    /// <summary>
    /// Imports SitObjectsAnalyzer results. The only state held is the cancellation token given at
    /// construction.
    /// </summary>
    public class SitItemImporter : IItemSnapshotImport<SitObjectsAnalyzer>
    {
        private CancellationToken _cancellationToken;

        public SitItemImporter(CancellationToken cancellationToken)
        {
            _cancellationToken = cancellationToken;
        }

        /// <summary>
        /// Role ids assigned here and object ids and GUIDs assigned by the private Import are
        /// reused by every later phase in this method.
        /// </summary>
        public void Import(string mpItemName, BulkDataManager bdm, SitObjectsAnalyzer analyzer, ImportErrorEventHandler oisie)
        {
            int itemId = bdm.GetItemId(mpItemName);

            List<PrivilegeInfo> privs = new List<PrivilegeInfo>();
            // Every mask is as wide as the total number of privileges, so each privilege's Value
            // must be below this count or BitArray.Set throws.
            int bitlSize = analyzer.Privileges.Count();
            string crole = string.Empty;
            BitArray cmask = new BitArray(bitlSize);
            foreach (var kv in analyzer.Privileges)
            {
                string item = kv.Key;
                string role = string.Empty;
                // A key such as role, delimiter, "Read" splits into role and item "Read".
                // Substring(index + 1) skips exactly one character, so the delimiter and the rule
                // marker are treated as one character long. A key with neither stays whole and
                // gets an empty role.
                int index = item.IndexOf(Constants.Delimiter);
                if (index == -1) index = item.LastIndexOf(Constants.RuleBeginMarker);
                if (index != -1)
                {
                    role = item.Substring(0, index);
                    item = item.Substring(index + 1);
                }

                // Role entries are emitted when the role changes, so all keys of one role must be
                // adjacent in Privileges' enumeration order. A role seen again later would produce
                // a second role entry with its own mask.
                if (role != crole)
                {
                    // The empty starting role is never emitted at a change, so privileges before
                    // the first named role only get their own entries.
                    if (crole != string.Empty)
                    {
                        privs.Add(new PrivilegeInfo(true, crole, cmask));
                    }
                    crole = role;
                    cmask = new BitArray(bitlSize);
                }

                // Each privilege gets a single-bit mask, for example Value 3 with 5 privileges
                // gives bits 00010. The same bit is OR-ed into the current role's combined mask.
                var mask = new BitArray(bitlSize);
                mask.Set(kv.Value, true);
                cmask.Set(kv.Value, true);
                privs.Add(new PrivilegeInfo(false, item, mask));
            }
            // The last group is always added, even when crole is empty. With no privileges at all
            // this is one entry with an empty role and a zero-length mask.
            privs.Add(new PrivilegeInfo(true, crole, cmask));
            bdm.FillPrivileges(privs, itemId);
            _cancellationToken.ThrowIfCancellationRequested();

            var roles = analyzer.Roles.Values.Select(i => new PrivilegeInfo(i.Name, i.MappedPrivileges)).ToList();
            // FillRoles returns the first database index and the number of roles written. Ids are
            // handed out consecutively in Roles.Values order, which is the same enumeration the
            // roles list was built from.
            var (roleIndex, roleCount) = bdm.FillRoles(roles, itemId);
            int i1 = roleIndex;
            foreach (SitRole role in analyzer.Roles.Values)
            {
                // Roles beyond roleCount keep their previous dbId.
                if (i1 - roleIndex >= roleCount)
                    break;
                role.dbId = i1++;
            }

            foreach (SitObject sitRootObject in analyzer.SitObjects.Values.Where(i => i.Parent == null))
            {
                // Domain roots are written without a freshly generated GUID. All other roots get
                // one.
                bool allowWriteVMObject = sitRootObject.Type != SitObjectConstants.TypeDomain;
                if (sitRootObject.Type == SitObjectConstants.TypeDomain)
                {
                    // An empty domain path is replaced by "*".
                    if (sitRootObject.Path == string.Empty)
                        sitRootObject.Path = "*";
                    // An empty name gets the same placeholder, and the path is left as it is.
                    if (sitRootObject.Name == string.Empty)
                        sitRootObject.Name = "*";
                    // A domain with no children is not written at all, so its dbObjectId stays
                    // unset and later phases that filter on dbObjectId > 0 pass over it.
                    if (!sitRootObject.Children.Any())
                        continue;
                }

                if (sitRootObject == analyzer.Root)
                {
                    // The analyzer root is named after the last backslash segment of its path, so
                    // "A\\B\\C" gives "C".
                    sitRootObject.Name = sitRootObject.Path.Split('\\').Last();
                }

                // The root is written before its memberships because ImportMembership reads the
                // parent's dbObjectId for its children.
                Import(mpItemName, bdm, sitRootObject, allowWriteVMObject, -1);
                ImportMembership(mpItemName, bdm, sitRootObject);
            }

            _cancellationToken.ThrowIfCancellationRequested();

            // User members of each group, taken from PropagatedChildren, get a row per user-group
            // pair. Both dbObjectGuid strings must parse as GUIDs, or the Guid constructor throws.
            foreach (var group in analyzer.SitObjects.Values.Where(i => i.IsGroup()))
            {
                foreach (var member in group.PropagatedChildren)
                {
                    if (member.IsUser())
                    {
                        bdm.WriteEffectiveMembership(new Guid(member.dbObjectGuid), new Guid(group.dbObjectGuid));
                    }
                }
            }

            // Membership trees are numbered 0 to Count - 1.
            var trees = NestedSetsBuilder.BuildMembershipTrees(analyzer.RootGroups, analyzer.CycleGroups);
            for (int i = 0; i < trees.Count; i++)
            {
                NestedSetsBuilder.VisitTree(trees[i], (node, depth) => bdm.WriteNestedSets(itemId, i, node.SitObject.dbObjectId, node.LeftIndex, node.RightIndex, depth));
            }

            //write VM tree
            NestedSetsBuilder.VisitTree(NestedSetsBuilder.BuildVMTree(analyzer.Root), (node, depth) => bdm.WriteNestedSets(itemId, trees.Count, node.SitObject.dbObjectId, node.LeftIndex, node.RightIndex, depth));

            _cancellationToken.ThrowIfCancellationRequested();
            ImportSecurity(bdm, analyzer);

            _cancellationToken.ThrowIfCancellationRequested();
            try
            {
                // The exception is traced and rethrown unchanged, so BuildNestedSets runs only
                // after a successful flush.
                bdm.Flush();
            }
            catch (Exception ex)
            {
                TraceHelper.TraceDebug($"Flush failed: {ex}");
                throw;
            }
            bdm.BuildNestedSets();
        }

        /// <summary>
        /// Gives each distinct ACL one GUID and maps every written object to the GUID of its ACL.
        /// Objects sharing an ACL share one set of entries.
        /// </summary>
        private void ImportSecurity(BulkDataManager bdm, SitObjectsAnalyzer analyzer)
        {
            HashSet<ACL> aclBag = analyzer.AclBag;
            var aclIds = new Dictionary<ACL, Guid>();

            foreach (ACL acl in aclBag)
            {
                try
                {
                    // If Add throws for an equal ACL key, the exception is ignored and the first
                    // GUID is kept.
                    aclIds.Add(acl, Guid.NewGuid());
                }
                catch { }
            }

            List<KeyValuePair<int, Guid>> objectAclKeyValues = new List<KeyValuePair<int, Guid>>();
            Dictionary<Guid, HashSet<IConfRepSecurityEntry>> inherited = new Dictionary<Guid, HashSet<IConfRepSecurityEntry>>();

            // Only objects written by this import have dbObjectId > 0.
            foreach (var sitObject in analyzer.SitObjects.Values.Where(i => i.dbObjectId > 0))
            {
                TraceHelper.TraceVerbose($"sit object: {sitObject}");
                // An ACL is rebuilt from the object's permissions and looked up by equality. An
                // object whose ACL is not in AclBag is logged and gets no security.
                var key = new ACL(sitObject.Permissions);
                if (!aclIds.TryGetValue(key, out Guid value))
                {
                    Trace.TraceError($"Acl not found: {sitObject}");
                    continue;
                }
                Guid objectAclGuid = value;
                objectAclKeyValues.Add(new KeyValuePair<int, Guid>(sitObject.dbObjectId, objectAclGuid));

                foreach (var permission in sitObject.Permissions)
                {
                    TraceHelper.TraceVerbose("sit permissions:" + permission.GetKey());
                    // A permission whose principal was never resolved to an object is logged and
                    // dropped.
                    if (analyzer.PermissionPrincipalObjects.TryGetValue(permission.Principal, out SitObject principalObject))
                    {
                        // The indexer throws if RoleId is not a known role.
                        var role = analyzer.Roles[permission.RoleId];
                        var owner = permission.Owner;
                        if (owner != null)
                        {
                            // An owner without a GUID skips only this permission. The object's
                            // other permissions are still written.
                            if (owner.dbObjectGuid == null) 
                            {
                                Trace.TraceWarning("Fail owner by dbObjectGUID: " + permission.GetKey());
                                continue;
                            }
                        }
                        // Without an owner, the entry uses Guid.Empty and level 0.
                        var securityEntry = new ConfRepSecurityEntry(new Guid(principalObject.dbObjectGuid), owner != null ? new Guid(owner.dbObjectGuid) : Guid.Empty, role.dbId, owner != null ? owner.Level : 0);
                        InsertSecurityValue(inherited, objectAclGuid, securityEntry);
                    }
                    else
                    {
                        Trace.TraceError($"Failed find received principal by key: {permission.GetKey()}:{sitObject}");
                    }
                }
            }

            // All entries are written as one explicit group, marked with value 1 and false.
            var m_inherited = new List<KeyValuePair<Guid, IConfRepSecurityValue2>>();
            foreach (var pair in inherited)
            {
                m_inherited.Add(new KeyValuePair<Guid, IConfRepSecurityValue2>(pair.Key, new ConfRepSecurityValue2(1, false, pair.Value)));
            }
            bdm.WriteSecurity(objectAclKeyValues, m_inherited, false);
        }


        /// <summary>
        /// Variant keyed per permission rather than per ACL. Each permission gets its own GUID, and
        /// entries are split into explicit, directly inherited and indirectly inherited groups.
        /// </summary>
        private void ImportSecurityFast(BulkDataManager bdm, SitObjectsAnalyzer analyzer)
        {
            var permissionAclIds = new Dictionary<SitObjectPermission, Guid>();

            foreach (var permission in analyzer.PermissionsBag.Values)
            {
                try
                {
                    // A permission equal to one already added is traced, and the first GUID is
                    // kept.
                    permissionAclIds.Add(permission, Guid.NewGuid());
                }
                catch
                {
                    TraceHelper.TraceError($"duplicated security entry: {permission}");
                }
            }

            List<KeyValuePair<int, Guid>> objectAclKeyValuesExplicit = new List<KeyValuePair<int, Guid>>();
            List<KeyValuePair<int, Guid>> objectAclKeyValuesInheritedDirect = new List<KeyValuePair<int, Guid>>();
            List<KeyValuePair<int, Guid>> objectAclKeyValuesInheritedIndirect = new List<KeyValuePair<int, Guid>>();

            Dictionary<Guid, HashSet<IConfRepSecurityEntry>> inherited = new Dictionary<Guid, HashSet<IConfRepSecurityEntry>>();
            Dictionary<Guid, HashSet<IConfRepSecurityEntry>> inheritedDirect = new Dictionary<Guid, HashSet<IConfRepSecurityEntry>>();
            Dictionary<Guid, HashSet<IConfRepSecurityEntry>> inheritedIndirect = new Dictionary<Guid, HashSet<IConfRepSecurityEntry>>();

            foreach (var sitObject in analyzer.SitObjects.Values.Where(i => i.dbObjectId > 0))
            {
                TraceHelper.TraceVerbose($"sit object: {sitObject}");
                foreach (var permission in sitObject.Permissions)
                {
                    TraceHelper.TraceVerbose("sit permissions:" + permission.GetKey());
                    if (!permissionAclIds.TryGetValue(permission, out Guid value))
                    {
                        Trace.TraceError($"Acl not found: {permission} in {sitObject}");
                        continue;
                    }
                    var permissionAclGuid = value;

                    if (analyzer.PermissionPrincipalObjects.TryGetValue(permission.Principal, out SitObject principalObject))
                    {
                        var role = analyzer.Roles[permission.RoleId];
                        var owner = permission.Owner;
                        if (owner != null)
                        {
                            if (owner.dbObjectGuid == null)
                            {
                                Trace.TraceWarning("Fail owner by dbObjectGUID: " + permission.GetKey());
                                continue;
                            }
                        }
                        var securityEntry = new ConfRepSecurityEntry(new Guid(principalObject.dbObjectGuid), owner != null ? new Guid(owner.dbObjectGuid) : Guid.Empty, role.dbId, owner != null ? owner.Level : 0);

                        // Non-inherited permissions go to the explicit group. Inherited ones are
                        // split by IsDirectInheritance.
                        if (!permission.IsInherited)
                        {
                            objectAclKeyValuesExplicit.Add(new KeyValuePair<int, Guid>(sitObject.dbObjectId, permissionAclGuid));
                            InsertSecurityValue(inherited, permissionAclGuid, securityEntry);
                        }
                        else if (permission.IsDirectInheritance)
                        {
                            objectAclKeyValuesInheritedDirect.Add(new KeyValuePair<int, Guid>(sitObject.dbObjectId, permissionAclGuid));
                            InsertSecurityValue(inheritedDirect, permissionAclGuid, securityEntry);
                        }
                        else
                        {
                            objectAclKeyValuesInheritedIndirect.Add(new KeyValuePair<int, Guid>(sitObject.dbObjectId, permissionAclGuid));
                            InsertSecurityValue(inheritedIndirect, permissionAclGuid, securityEntry);
                        }
                    }
                    else
                    {
                        Trace.TraceError($"Failed find received principal by key: {permission.GetKey()}:{sitObject}");
                    }
                }
            }

            // The groups are written with values 1, 2 and 3. Only the two inherited groups pass
            // true to WriteSecurity.
            var m_explicit = new List<KeyValuePair<Guid, IConfRepSecurityValue2>>();
            foreach (var pair in inherited)
            {
                m_explicit.Add(new KeyValuePair<Guid, IConfRepSecurityValue2>(pair.Key, new ConfRepSecurityValue2(1, false, pair.Value)));
            }
            var m_inheritedDirect = new List<KeyValuePair<Guid, IConfRepSecurityValue2>>();
            foreach (var pair in inheritedDirect)
            {
                m_inheritedDirect.Add(new KeyValuePair<Guid, IConfRepSecurityValue2>(pair.Key, new ConfRepSecurityValue2(2, true, pair.Value)));
            }
            var m_inheritedIndirect = new List<KeyValuePair<Guid, IConfRepSecurityValue2>>();
            foreach (var pair in inheritedIndirect)
            {
                m_inheritedIndirect.Add(new KeyValuePair<Guid, IConfRepSecurityValue2>(pair.Key, new ConfRepSecurityValue2(3, true, pair.Value)));
            }

            bdm.WriteSecurity(objectAclKeyValuesExplicit, m_explicit, false);
            bdm.WriteSecurity(objectAclKeyValuesInheritedDirect, m_inheritedDirect, true);
            bdm.WriteSecurity(objectAclKeyValuesInheritedIndirect, m_inheritedIndirect, true);
        }

        /// <summary>
        /// Writes the children of a written object and recurses through the hierarchy. A group
        /// returns at once, so a group's members are neither written nor walked here.
        /// </summary>
        private void ImportMembership(string mpItemName, BulkDataManager bdm, SitObject sitObject)
        {
            if (sitObject.IsGroup())
                return;

            foreach (var children in sitObject.Children)
            {
                SitObject sitUser = children;

                // A VM-hierarchy child is tagged once with its parent's database id. This depends
                // on the parent having been written before this call.
                if (sitUser.IsVMHierarchy && !sitUser.Properties.Any(i => i.Name == Constants.MEMBENSHIP))
                {
                    string message = $"Membership added: {sitObject} -> {sitUser}";
                    TraceHelper.TraceDebug(message);
                    sitUser.Properties.Add(new SitObjectProperty { Name = Constants.MEMBENSHIP, Value = sitObject.dbObjectId.ToString() });
                }

                // A child whose Parent is some other object is skipped: it is not written, and
                // nothing else in this loop is done for it here.
                if (sitUser.Parent != sitObject)
                {
                    string message = $"Relation broken: {sitUser}";
                    TraceHelper.TraceDebug(message);
                    continue;
                }

                // Objects that are not users, groups or domains get an account name from the last
                // backslash segment of the parent's Id, unless one is already present.
                if (!sitUser.IsUser() && !sitUser.IsGroup() && !sitUser.IsDomain())
                {
                    if (!sitUser.Properties.Any(i => i.Name == Constants.ACCOUNT_NAME))
                    {
                        sitUser.Properties.Add(new SitObjectProperty
                        {
                            Name = Constants.ACCOUNT_NAME,
                            Value = sitObject.Id.Split('\\').Last()
                        });
                    }
                }

                // Principals and objects with any of the low 16 bits of Level set are written
                // under the parent's id. Others pass -1 and are written without one.
                Import(mpItemName, bdm, sitUser, true, sitUser.IsPrincipal() || ((sitUser.Level & 0xffff) != 0) ? sitObject.dbObjectId : -1);
            }

            // For an Exchange-type object, its first VM-root child is recursed into before the
            // other children.
            var vmObject = (sitObject.Type == Constants.ExchangeObjectType) ?
                    sitObject.Children.Where(i => SitObjectsAnalyzer.IsVMRoot(i)).FirstOrDefault() : null;
            if (vmObject != null)
            {
                ImportMembership(mpItemName, bdm, vmObject);
            }

            foreach (var children in sitObject.Children)
            {
                // Children that were not written, for example ones skipped above, are not recursed
                // into.
                if (children.dbObjectId <= 0)
                {
                    TraceHelper.TraceDebug($"Skip membership Add: {children} -> {sitObject}");
                    continue;
                }
                // The VM-root child was already handled above, so it is not visited twice.
                if (children == vmObject)
                    continue;
                ImportMembership(mpItemName, bdm, children);
            }


        }

        /// <summary>
        /// Converts one SitObject to a configuration record, writes it, and stores the returned id
        /// and the record's GUID on the object for the membership, nested-set and security phases.
        /// </summary>
        private void Import(string mpItemName, BulkDataManager bdm, SitObject sitObject, bool writeVirtualObjectId, int vmObjectId)
        {
            Guid objGUID;
            TraceHelper.TraceDebug($"Adding to db: {sitObject}");

            ConfRepComputerObject2 confRepObject = ConfObjectConverter.MakeConfObject(mpItemName, true);
            // A new upper-case GUID is set only when requested. Otherwise the record keeps
            // whatever GUID MakeConfObject gave it.
            if (writeVirtualObjectId)
            {
                confRepObject.ObjectGUID = (objGUID = Guid.NewGuid()).ToString().ToUpper();
            }
            // A null Name falls back to the last backslash segment of Path.
            confRepObject.ObjectName = sitObject.Name ?? sitObject.Path.Split('\\').Last();
            confRepObject.ObjectPath = sitObject.Path;
            // Only objects that are neither domains nor principals have their name and path
            // unescaped.
            if (!sitObject.IsDomain() && !sitObject.IsPrincipal())
            {
                confRepObject.ObjectName = Utils.UnescapeValue(sitObject.Name);
                confRepObject.ObjectPath = Utils.UnescapeValue(sitObject.Path);
            }
            confRepObject.ObjectType = sitObject.Type;
            // User and group paths have their hierarchy segment replaced by the computers segment.
            if (sitObject.IsUser())
            {
                confRepObject.ObjectPath = confRepObject.ObjectPath?.Replace(Constants.UsersHierarchy, Constants.Computers);
            }
            if (sitObject.IsGroup())
            {
                confRepObject.ObjectPath = confRepObject.ObjectPath?.Replace(Constants.GroupsHierarchy, Constants.Computers);
            }
            if (sitObject.IsPrincipal() && confRepObject.ObjectPath.StartsWith(Constants.PrincipalPathPrefix))
            {
                confRepObject.ObjectPath = confRepObject.ObjectPath.Substring(8);
            }
            confRepObject.Hidden = false;

            List<IConfRepObjectPropertyValue> props = new List<IConfRepObjectPropertyValue>();
            foreach (var property in sitObject.Properties)
            {
                string originalName = property.OriginalName;
                // An original name matching the ignored pattern is dropped, so the property falls
                // back to its own Name.
                if (originalName != null && Regex.IsMatch(originalName, Constants.IgnoredOriginalNamePattern))
                {
                    originalName = null;
                }
                props.Add(ConfObjectConverter.MakePropertyValue(originalName ?? property.Name, property.Name, property.Value));
            }
            ConfRepObjectValue2 item = new ConfRepObjectValue2(confRepObject, props);
            // A vmObjectId of -1 selects the overload without a parent id.
            sitObject.dbObjectId = vmObjectId == -1 ? bdm.Write(item) : bdm.Write(item, vmObjectId);

            sitObject.dbObjectGuid = confRepObject.ObjectGUID;
        }

        /// <summary>
        /// Gets or creates the entry set for an ACL GUID. Equal entries are kept once by the
        /// HashSet.
        /// </summary>
        private void InsertSecurityValue(Dictionary<Guid, HashSet<IConfRepSecurityEntry>> container, Guid aclGuid, IConfRepSecurityEntry value)
        {
            if (!container.TryGetValue(aclGuid, out HashSet<IConfRepSecurityEntry> confRepSecurityEntries))
            {
                container[aclGuid] = confRepSecurityEntries = new HashSet<IConfRepSecurityEntry>();
            }
            confRepSecurityEntries.Add(value);
        }
    }
}
