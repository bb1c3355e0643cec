/*
 * Builds a tree of SitObject nodes and their permissions from a Hashtable whose values are
 * dictionaries of CRVMObject keyed by object type. Analyze works in phases: it first reads
 * GLOBPERM and ROLE objects into GlobalPermissions, Roles and the Privileges index, then parses
 * all other objects (other types first, then DOMAIN, then CONTAINER and GROUP). After that it
 * resolves deferred folder links, links each object to the parent derived from its id, reshapes
 * the tree from Root, reattaches members and splices out VM root folders. Equal permissions and
 * principals are shared through PermissionsBag and PermissionPrincipals. PropagatePermissions is a
 * separate later call that needs Root set by Analyze, and Analyze clears only SitObjects.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Ellavan.Vma.Common;
using Ellavan.VMA.Common.SitLib.Management;
using System.Collections;
using System.Diagnostics;
using EllaVanLib;
using System.Linq;
using System.Runtime.InteropServices;
using Ellavan.Vma.Common.Logging;

namespace Ellavan.Vma.SitProcessing.Snapshot
{
    /// <summary>
    /// All results are exposed as public collections that callers read after Analyze and
    /// PropagatePermissions; apart from SitObjects they are filled but never reset, so each
    /// instance holds what every call on it added.
    /// </summary>
    public class SitObjectsAnalyzer
    {
        /// <summary>
        /// The handler decides which object properties are kept (ReportProperty) and how they are
        /// renamed and typed (MapProperty).
        /// </summary>
        public SitObjectsAnalyzer(SitObjectHandler sitObjectHandler)
        {
            m_objecthandler = sitObjectHandler;
        }

        /// <summary>
        /// The callback runs once per parsed object in Analyze and once per visited node in
        /// PropagatePermissionsFrom; without this constructor a no-op is used.
        /// </summary>
        public SitObjectsAnalyzer(SitObjectHandler sitObjectHandler, Action updateStatus) : this(sitObjectHandler)
        {
            m_okToUpdateStatus = updateStatus;
        }

        /// <summary>
        /// Set of known principals found between all permissions on the object
        /// </summary>
        public Dictionary<string, SitPrincipal> PermissionPrincipals { get; } = new Dictionary<string, SitPrincipal>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Filled in the hierarchy pass, and only for principals whose lookup id built from the
        /// object's container, name and group flag is a key of PermissionPrincipals.
        /// </summary>
        public Dictionary<SitPrincipal, SitObject> PermissionPrincipalObjects { get; } = new Dictionary<SitPrincipal, SitObject>();

        /// <summary>
        /// Keyed by the last backslash segment of the role object's id, compared without case.
        /// </summary>
        public Dictionary<string, SitRole> Roles { get; } = new Dictionary<string, SitRole>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Privilege name to bit position, filled only from the BUILTIN_FULL role after sorting,
        /// e.g. privileges [C, A, B] give A=0, B=1, C=2; these positions index every role's
        /// MappedPrivileges.
        /// </summary>
        public Dictionary<string, int> Privileges { get; } = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Keyed by GetKey with the default ordinal comparer; each key holds a single instance that
        /// every object with an equal permission points to.
        /// </summary>
        public Dictionary<string, SitObjectPermission> PermissionsBag { get; } = new Dictionary<string, SitObjectPermission>();

        /// <summary>
        /// Keyed by GetKey; after the role pass only entries whose RoleId is a key of Roles remain.
        /// </summary>
        public Dictionary<string, SitObjectPermission> GlobalPermissions { get; } = new Dictionary<string, SitObjectPermission>();

        /// <summary>
        /// Distinct permission sets seen on nodes during propagation; duplicates are detected by
        /// ACL equality.
        /// </summary>
        public System.Collections.Generic.HashSet<ACL> AclBag { get; } = new System.Collections.Generic.HashSet<ACL>();

        /// <summary>
        /// Keyed by object id without case; parent lookups use derived ids and folder lookups use
        /// "FOLDER\\" plus the folder id.
        /// </summary>
        public Dictionary<string, SitObject> SitObjects { get; } = new Dictionary<string, SitObject>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Set to a MACHINE object whose parent id is not found; if several exist, each is logged
        /// and the last one seen stays.
        /// </summary>
        public SitObject Root { get; private set; }

        /// <summary>
        /// Every group is added when parsed and removed once KnowChild makes it another object's
        /// child; links made directly in the hierarchy pass do not remove it.
        /// </summary>
        public System.Collections.Generic.HashSet<SitObject> RootGroups { get; private set; } = new System.Collections.Generic.HashSet<SitObject>();
        /// <summary>
        /// Groups reached a second time while ProcessAddingMember flattens nested groups.
        /// </summary>
        public System.Collections.Generic.HashSet<SitObject> CycleGroups { get; private set; } = new System.Collections.Generic.HashSet<SitObject>();

        SitObjectHandler m_objecthandler;

        /// <summary>
        /// A no-op default lets the status callback be invoked without a null check.
        /// </summary>
        readonly Action m_okToUpdateStatus = () => { };

        /// <summary>
        /// Returns the SitObjects property itself, not a copy; each Hashtable value must be a
        /// Dictionary&lt;string, CRVMObject&gt; or the casts throw.
        /// </summary>
        public Dictionary<string, SitObject> Analyze(Hashtable objectList)
        {
            SitObjects.Clear();

            // Folder links whose folder was not yet parsed when the property was read; both maps
            // are resolved after all objects exist.
            var unknownFolderIdsChildren = new Dictionary<SitObject, List<string>>();
            var unknownFolderIdsParents = new Dictionary<SitObject, List<string>>();
            // Pairs of an object and the member ids listed on it, used by the member fix pass near
            // the end.
            List<ValueTuple<SitObject, List<string>>> sitMembers = new List<ValueTuple<SitObject, List<string>>>();
            // Collects the part before the last backslash of each newly registered principal name.
            var knownPrincipalParents = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Workaround: DB SIT model doesn't include Trustee class, but we need to
            // map permissions from objects of this type to objects of their principals.
            // We have to store this info in a separate dictionary.

            // Process to fill these dictionaries too.
            // Workaround ends
            foreach (var entry in objectList.OfType<DictionaryEntry>()
                .Where(d => d.Key.Equals("GLOBPERM") || d.Key.Equals("ROLE"))) // Security objects first
            {
                // Dispatch below is on each object's Type, so objects of other types inside these
                // two entries are ignored.
                foreach (CRVMObject crvmObject in ((Dictionary<string, CRVMObject>)entry.Value).Values)
                {
                    if ("GLOBPERM".Equals(crvmObject.Type, StringComparison.InvariantCultureIgnoreCase))
                    {
                        SitObjectPermission globalPermission = new SitObjectPermission();

                        foreach (var prop in crvmObject.Properties)
                        {
                            MapVmProperty(globalPermission, prop.Name, prop.Value);
                        }

                        // Runs before GetKey so the permission already carries the shared
                        // principal instance with its Id set; a PRINCIPALS or ISGROUP property
                        // must have been read, or Principal is null here.
                        KnowPermissionPrincipalAsGroup(globalPermission, knownPrincipalParents);
                        // Add throws if two global permissions produce the same key.
                        GlobalPermissions.Add(globalPermission.GetKey(), globalPermission);
                    }
                    else if ("ROLE".Equals(crvmObject.Type, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // For example an id "ROLE\\R1" gives the role id "R1".
                        var id = crvmObject.Id.Split('\\').Last();
                        var role = new SitRole() { Id = id };

                        foreach (var prop in crvmObject.Properties)
                        {
                            // Names like "PREVIL_READ_1" yield privilege "READ"; the capture group
                            // is optional, so "PREVIL__x" adds an empty name.
                            Match match = Regex.Match(prop.Name, "^PREVIL_([^_]+)?_");

                            if (match.Success)
                            {
                                var privName = match.Groups[1].Value;
                                role.Privileges.Add(privName);
                            }
                            else
                            {
                                // The role id is placed into the pattern as is, so only a property
                                // named exactly ROLE_<id>_NAME is the role's display name.
                                match = Regex.Match(prop.Name, "^ROLE_" + id + "_NAME$");

                                if (match.Success)
                                {
                                    var getValue = m_objecthandler.MapProperty(objectList, crvmObject, prop);
                                    // MapProperty returns (name, value, type); if mapping renamed
                                    // the property the mapped name is used as the role name,
                                    // otherwise the mapped value.
                                    role.Name = prop.Name != getValue.Item1 ? getValue.Item1 : getValue.Item2; // map only known properties. 
                                }
                            }
                        }

                        // Only this role defines the bit index; without it Privileges stays empty
                        // and every MappedPrivileges has length zero. Sort reorders this role's
                        // own list, and a repeated privilege name makes Add throw.
                        if (id == "BUILTIN_FULL") // enumerate privileges for calculating Mapped Privileges and grant permissions
                        {
                            role.Privileges.Sort();

                            for (int index = 0; index < role.Privileges.Count; index++)
                            {
                                Privileges.Add(role.Privileges[index], index);
                            }
                        }

                        Roles.Add(role.Id, role);
                    }
                }
            }

            // ToList takes a snapshot so entries can be removed from GlobalPermissions while
            // iterating.
            foreach (var globPerm in GlobalPermissions.Values.ToList())
            {
                if (globPerm.RoleId == null || !Roles.ContainsKey(globPerm.RoleId))
                {
                    GlobalPermissions.Remove(globPerm.GetKey());
                    Trace.TraceError("MAP_FAIL : Role '" + globPerm.RoleId + "' of Global Permission for '" + globPerm.Principal.Name);
                }
            }

            // Once we can get 2 dictionaries
            // we can parse remaning objects and build sit objects.
            foreach (var entry in objectList.OfType<DictionaryEntry>()
                .Where(d => !d.Key.Equals("GLOBPERM") && !d.Key.Equals("ROLE"))
                .OrderBy(d => d.Key.Equals("CONTAINER") || d.Key.Equals("GROUP") ? 2 : d.Key.Equals("DOMAIN") ? 1 : 0)) // Parse other objects first, then domains and finish with containers and groups
            {
                // The OrderBy sorts keys to 0 for other types, 1 for DOMAIN and 2 for CONTAINER
                // and GROUP, so folders referenced by other objects are usually parsed before the
                // final pass over containers and groups.
                Trace.TraceInformation(string.Format("Parsing {0} objects.", entry.Key));

                foreach (CRVMObject crvmObject in ((Dictionary<string, CRVMObject>)entry.Value).Values)
                {
                    m_okToUpdateStatus();

                    var sitObject = new SitObject();

                    sitObject.Id = crvmObject.Id;
                    sitObject.Path = crvmObject.Path;
                    // The name is the last backslash segment of the path, e.g. "A\\B\\C" gives
                    // "C".
                    sitObject.Name = crvmObject.Path.Split('\\').Last();
                    sitObject.Type = crvmObject.Type;
                    // The same instance under a second name; both refer to the object being built.
                    var unknown = sitObject;

                    // Domain and principal paths and names are unescaped with AD_Utils before any
                    // use as keys or display text.
                    if (unknown.IsDomain() || unknown.IsPrincipal())
                    {
                        unknown.Path = AD_Utils.UnescapeString(unknown.Path);
                        unknown.Name = AD_Utils.UnescapeString(unknown.Name);
                    }

                    // Every group starts as a root group until KnowChild places it under another
                    // object.
                    if (unknown.IsGroup())
                    {
                        RootGroups.Add(unknown);
                    }

                    // various permissions are received as individual properties in Hashkey format
                    // in order to compose permission we must parse and group these properties by permission ID
                    var associatedPermissions = new Dictionary<string, SitObjectPermission>();
                    // Created only when the first member property appears, so objects without
                    // members add nothing to sitMembers.
                    List<string> addingMembers = null;

                    foreach (var prop in crvmObject.Properties)
                    {
                        if (prop.Name == "TYPE")
                        {
                            continue; //ignore 
                        }
                        else if (prop.Name.StartsWith(@"ENMACE2\") && Regex.IsMatch(prop.Name, @"ENMACE2\\\d+\\NAME$"))
                        {
                            // Properties shaped like ENMACE2\<digits>\NAME list members;
                            // StartsWith is a cheap filter before the regex, and each value is
                            // later used as a SitObjects key.
                            if (addingMembers == null)
                            {
                                addingMembers = new List<string>();
                            }
                                
                            addingMembers.Add(prop.Value);
                        }
                        else
                        {
                            Match match;
                            // The pattern is not anchored; "7\\ENMACE2\\ROLE" gives permission id
                            // "7" and field "ROLE", so all fields with the same id fill one
                            // permission, and MapVmProperty ignores unknown fields.
                            if ((match = Regex.Match(prop.Name, @"(\d+)\\ENMACE2\\(.*)")).Success)
                            {
                                string id = match.Groups[1].Value;
                                SitObjectPermission permission;

                                if (!associatedPermissions.TryGetValue(id, out permission))
                                {
                                    associatedPermissions[id] = permission = new SitObjectPermission();
                                }

                                MapVmProperty(permission, match.Groups[2].Value, prop.Value);
                            }
                            else if ((match = Regex.Match(prop.Name, @"^AUDIT\\TYPE\\ATTRIBUTE\\MS-Inherited-Access-List\\ADD\\(.*)")).Success) // Get folder name of each inherited perm 
                            {
                                // For an inherited-access property, the named folder gets the
                                // current object as a child; if the folder is not yet in
                                // SitObjects the id is queued in unknownFolderIdsChildren.
                                var folderId = AD_Utils.UnescapeString(prop.Value);

                                if (SitObjects.TryGetValue("FOLDER\\" + folderId, out var folder)) // this folder was already parsed
                                {
                                    KnowChild(folder, unknown);
                                }
                                else // keep this folder for setup children (resolve when parsing the rest of objects)
                                {
                                    if (!unknownFolderIdsChildren.TryGetValue(unknown, out var folderIdList))
                                    {
                                        unknownFolderIdsChildren[unknown] = folderIdList = new List<string>();
                                    }

                                    folderIdList.Add(folderId);
                                }

                            }
                            else if ((match = Regex.Match(prop.Name, @"^FOLDER\\MembershipFolders\\([^\\]*)\\ADD")).Success) // Principal Parent Scan
                            {
                                // For a membership folder property the direction is reversed: the
                                // folder becomes a child of the current object, or the id is
                                // queued in unknownFolderIdsParents.
                                var folderId = AD_Utils.UnescapeString(prop.Value);

                                if (SitObjects.TryGetValue("FOLDER\\" + folderId, out var folder)) // this folder was already parsed
                                {
                                    KnowChild(unknown, folder);
                                }
                                else // keep this folder to see its children later
                                {
                                    if (!unknownFolderIdsParents.TryGetValue(unknown, out var folderIdList))
                                    {
                                        unknownFolderIdsParents[unknown] = folderIdList = new List<string>();
                                    }

                                    folderIdList.Add(folderId);
                                }
                            }
                            else if (!unknown.IsPrincipal() && !unknown.IsDomain() && !prop.Name.Equals("FOREST\\DEFAULTDOMAINNAME", StringComparison.OrdinalIgnoreCase) &&
                                !m_objecthandler.ReportProperty(crvmObject, prop))
                            {
                                // Principals, domains and FOREST\DEFAULTDOMAINNAME skip the
                                // handler's filter; every other property the handler does not
                                // report is dropped here.
                                TraceHelper.TraceDebug("VM PROPERTY REJECTED BY USER : " + prop.Name + " DURING SIT OBJECTS ANALYSIS!");
                            }
                            else
                            {
                                // Item1 is the mapped name, Item2 the value and Item3 the type,
                                // matching the assignments below.
                                var mappedProp = m_objecthandler.MapProperty(objectList, crvmObject, prop);

                                SitObjectProperty objProp = new SitObjectProperty()
                                {
                                    OriginalName = prop.Name,
                                    Name = mappedProp.Item1,
                                    Type = mappedProp.Item3,
                                    Value = mappedProp.Item2
                                };

                                unknown.Properties.Add(objProp);
                            }
                        }
                    }

                    foreach (var permission in associatedPermissions.Values)
                    {
                        if (!KnowPermissionPrincipalAsGroup(permission, knownPrincipalParents))
                        {
                            TraceHelper.TraceDebug("SKIPPING BECAUSE PRINCIPAL '" + permission.Principal.Name + "' IS NOT KNOWN IS_GROUP : " + permission.RoleId + " FOR " + unknown.Name + StringLookup.be(-1973193527));
                        }
                        else if (permission.RoleId == null || !Roles.ContainsKey(permission.RoleId))
                        {
                            GlobalPermissions.Remove(permission.GetKey());
                            // The permission is only logged and is not attached to the object.
                            Trace.TraceError("MAP_FAIL : Missing role : " + permission.RoleId + " for permission of principal " + permission.Principal.Name + " in SitObject " + unknown.Name);
                        }
                        else
                        {
                            // If a permission with the same key is already in the bag, that
                            // earlier instance is attached and this one is discarded, so a shared
                            // instance keeps the Owner of the object that added it first.
                            permission.Owner = unknown;
                            SitObjectPermission sitObjectPermission;

                            if (!PermissionsBag.TryGetValue(permission.GetKey(), out sitObjectPermission))
                            {
                                PermissionsBag.Add(permission.GetKey(), permission);
                                sitObjectPermission = permission;
                            }

                            unknown.Permissions.Add(sitObjectPermission);
                        }
                    }

                    if (addingMembers != null)
                    {
                        sitMembers.Add(new ValueTuple<SitObject, List<string>>(unknown, addingMembers));
                    }

                    // For a duplicate id the first object stays in SitObjects and the later one is
                    // only logged.
                    if (SitObjects.ContainsKey(unknown.Id))
                    {
                        Trace.TraceError(string.Format(StringLookup.be(-1973192915), unknown));
                    }
                    else
                    {
                        SitObjects.Add(unknown.Id, unknown);
                    }
                }
            }

            // Each role's bits follow the Privileges index, e.g. with A=0, B=1, C=2 a role holding
            // [C] gets bits 0,0,1; names missing from the index set no bit.
            foreach (var role in Roles.Values)
            {
                role.MappedPrivileges = new BitArray(Privileges.Count);

                foreach (var roleMemberValue in role.Privileges)
                {
                    if (Privileges.TryGetValue(roleMemberValue, out int index))
                    {
                        role.MappedPrivileges.Set(index, true);
                    }
                }
            }

            Trace.TraceInformation("Recreate children lists.");

            // Resolves queued inherited-access links in the same direction as the direct case: the
            // folder found by id gets the queued object as a child, and ids still missing are only
            // logged.
            foreach (var kvp in unknownFolderIdsChildren)
            {
                SitObject parent = kvp.Key;

                foreach (string entryId in kvp.Value)
                {
                    if (SitObjects.TryGetValue("FOLDER\\" + entryId, out SitObject child))
                    {
                        KnowChild(child, parent);
                    }
                    else // very unlikely we will go here.
                    {
                        TraceHelper.TraceVerbose(StringLookup.be(-1973192864) + entryId + StringLookup.be(-1973192825) + parent.Path);
                    }
                }
            }

            // Resolves queued membership folders: the found folder becomes a child of the queued
            // object.
            foreach (var kvp in unknownFolderIdsParents)
            {
                SitObject child = kvp.Key;

                foreach (string entryId in kvp.Value)
                {
                    if (SitObjects.TryGetValue("FOLDER\\" + entryId, out SitObject parent))
                    {
                        KnowChild(child, parent);
                    }
                    else // unlikely too
                    {
                        Trace.TraceWarning(StringLookup.be(-1973192812) + entryId + StringLookup.be(-1973192774) + child.Path);
                    }
                }
            }


            Trace.TraceInformation("Parsing for hierarchy.");

            foreach (var sitObject in SitObjects.Values)
            {
                if (sitObject.IsGroup())
                {
                    // Starts from the direct children and then adds members of nested groups; the
                    // group itself and entries already present are skipped and logged.
                    sitObject.PropagatedChildren = new System.Collections.Generic.HashSet<SitObject>(sitObject.Children);

                    foreach (var subObject in sitObject.Children.Where(o => o.IsGroup()))
                    {
                        // Each direct subgroup is walked with a fresh visited set, and All with a
                        // lambda returning true is used only to visit every member.
                        ProcessAddingMember(subObject, new System.Collections.Generic.HashSet<SitObject>()).All(member =>
                        {
                            if (!sitObject.PropagatedChildren.Contains(member) && sitObject != member)
                            {
                                sitObject.PropagatedChildren.Add(member);
                            }
                            else
                            {
                                Trace.TraceInformation(StringLookup.be(-1973191970) + member.Path);
                            }

                            return true;
                        });
                    }
                }

                // Parent ids come from the id string, so lookups stay in the dictionary; groups
                // and users go up two levels instead of one.
                string parentId = SitObject.GetParentId(sitObject.Id); // Getting the parent from its Id is fater - constant time with dictionary lookup

                if (sitObject.IsGroup() || sitObject.IsUser())
                {
                    parentId = SitObject.GetParentId(parentId);
                }

                // With no parent found, a MACHINE becomes Root, a VAULT stays parentless, and any
                // other type is logged and left parentless.
                if (!SitObjects.TryGetValue(parentId, out SitObject parent))
                {
                    if (sitObject.Type == "MACHINE")
                    {
                        if (Root != null)
                        {
                            Trace.TraceError(string.Format("Found second HOST object {0}, while already know initial host: {1}. " +
                                "Doublecheck what hosts are part of this Audit Item / processed data snapshot", sitObject, Root));
                        }
                        Root = sitObject;
                    }
                    else if (sitObject.Type != "VAULT") // if type == VAULT leave this object without parent ad don't show this object anywhere.
                    {
                        Trace.TraceError(string.Format("Unvalidated State {0}, has no parent.", sitObject));
                    }
                }
                else
                {
                    sitObject.Parent = parent;

                    if (parent.Children.Contains(sitObject))
                    {
                        Trace.TraceWarning(string.Format("Duplicated object {0}, within same {1}.", parent, sitObject));
                    }
                    else
                    {
                        parent.Children.Add(sitObject);
                    }

                    // A domain with a DefaultNamingContext property also gets the object with that
                    // id as its Parent; the first parent keeps it in its Children, so the domain
                    // is listed under both.
                    if (sitObject.Type == "DOMAIN") // getting DOMAIN node
                    {
                        // SingleOrDefault throws if the domain carries this property more than
                        // once.
                        var property = sitObject.Properties.Where(p => p.Name.Equals("DefaultNamingContext", StringComparison.OrdinalIgnoreCase)).SingleOrDefault();

                        if (property != null)
                        {
                            sitObject.Properties.Remove(property);

                            if (SitObjects.TryGetValue(property.Value, out SitObject parentDomain))
                            {
                                parentDomain.Children.Add(sitObject);
                                sitObject.Parent = parentDomain;
                            }
                            else
                            {
                                Trace.TraceError("Cannot locate DEFAULTNAMINGCONTEXT '" + property.Value + "' of domain : " + sitObject.Id + ", path=" + sitObject.Path + " in dictionary!");
                            }
                        }                       
                    }
                    if (sitObject.IsGroup() || sitObject.IsUser())
                    {
                        // The container name is left out when the parent is named Root; e.g. a
                        // group G1 under Users gives "Users\\G1=True".
                        var parentContainerName = sitObject.Parent.Name.Equals("Root", StringComparison.OrdinalIgnoreCase) ? string.Empty : sitObject.Parent.Name;
                        var principalSearchId = parentContainerName + (string.IsNullOrEmpty(parentContainerName) ? string.Empty : @"\") + sitObject.Name + "=" + sitObject.IsGroup();

                        if (PermissionPrincipals.TryGetValue(principalSearchId, out var principal))
                        {
                            // Some principals without explicit permissions are not exist in permission principals dictionary.
                            // We need to know Principal + SitObject + VMBasic Object from its full ModelId by searching in model objects.
                            PermissionPrincipalObjects[principal] = sitObject;
                        }
                    }
                }
            }

            Trace.TraceInformation("Known permission principals and knowing objects are known. Calculating back permissions for parent objects.");

            // PropagatePermissionsFor reshapes the tree from Root: it removes some nodes, changes
            // types and rebuilds paths.
            if (Root != null)
            {
                TraceHelper.TraceVerbose("Propagating permissions...");
                PropagatePermissionsFor(null, Root, true);
            }

            // Fixing not well-designed members that appear on folder level objects due to adding removing data registration.
            sitMembers.Sort((x, y) => y.Item1.Id.CompareTo(x.Item1.Id));
            // The sort puts owners in descending id order, and toRemove makes each member id
            // handled once, so the first owner in that order decides where a member ends up.
            System.Collections.Generic.HashSet<string> toRemove = new System.Collections.Generic.HashSet<string>();

            Trace.TraceInformation("Fixing not well-designed members.");

            foreach (var item in sitMembers)
            {
                SitObject folderLevelObject = item.Item1;

                // Climbs to the nearest ancestor still in SitObjects, since earlier reshaping may
                // have removed the listing object.
                while (folderLevelObject != null && !SitObjects.ContainsKey(folderLevelObject.Id))
                {
                    folderLevelObject = folderLevelObject.Parent;
                }

                if (folderLevelObject == null)
                {
                    Trace.TraceError($"Failed to fix map members of {item.Item1}");
                    continue;
                }

                TraceHelper.TraceVerbose($"Fixing member list for: {folderLevelObject}");

                foreach (var sitObjectId in item.Item2)
                {
                    if (!toRemove.Add(sitObjectId))
                    {
                        TraceHelper.TraceVerbose($"Object already in Remove list {sitObjectId} skipping...");
                        continue;
                    }

                    if (!SitObjects.TryGetValue(sitObjectId, out var objectToHandle))
                    {
                        Trace.TraceWarning($"Not found member for: {sitObjectId}");
                        continue;
                    }

                    // The member is given the found object as its Parent and added to that
                    // object's Children.
                    objectToHandle.Parent = folderLevelObject;
                    objectToHandle.Parent.Children.Add(objectToHandle);
                }
            }

            Trace.TraceInformation("Cleaning SitObjects dictionary from unkniwn objects.");

            if (Root != null)
            {
                var list = new List<SitObject>();
                // Besides collecting VM root folders, this walk sets IsVMHierarchy and recomputes
                // Level on every node under Root.
                gatherUnknowLoadedItems(Root, list);

                if (list.Count() == 0)
                {
                    Trace.TraceError("No VAULT object was found, try to collect snapshot once more.");
                }
                else
                {
                    // if you found one of then remove from parent
                    foreach (SitObject removeMe in list)
                    {
                        TraceHelper.TraceVerbose(string.Format("Removing {0}, Parent: {1}, re-linking children and resolving path...", removeMe.Id, removeMe.Parent));
                        // Splices the node out: its children join its parent's Children, and those
                        // whose Parent was this node now point to the parent.
                        removeMe.Parent.Children.Remove(removeMe);
                        removeMe.Parent.Children.UnionWith(removeMe.Children);
                        removeMe.Children.All(c =>
                        {
                            if (c.Parent == removeMe)
                            {
                                c.Parent = removeMe.Parent;
                            }

                            return true;
                        });
                        // Giving the removed node its parent's path makes the updatePath call with
                        // isRoot true rebuild descendant paths as parent path plus child names.
                        removeMe.Path = removeMe.Parent.Path;
                        updatePath(removeMe, true, null, null); // update object paths within VM hierarchy
                        SitObjects.Remove(removeMe.Id);
                    }
                }
            }

         return SitObjects;
        }

        public static bool IsVMRoot(SitObject sitObject)
        {
            // Parent is read only when type and name match, and it must then be non-null.
            return sitObject.Type == "VAULTROOT" && sitObject.Name == "UnstructuredData" && sitObject.Parent.Type == "ROOTFOLDERS";
        }

        /// <summary>
        /// Adds child object, if it is not added already. Take into account cycles.
        /// </summary>
        void KnowChild(SitObject object1, SitObject object2)
        {
            // Only self-links and repeated links are skipped; object2 becomes a child of object1.
            if (object1 == object2 || object1.Children.Contains(object2)) // if folders are equal or subfolder was already known then we need to skip it
            {
                Trace.TraceInformation("The folder " + object2.Path + " is already known as a parent for " + object1.Path);
                return;
            }

            object1.Children.Add(object2);

            // A group that becomes anyone's child here is no longer a root group.
            if (object2.IsGroup())
            {
                RootGroups.Remove(object2);
            }
        }

        void gatherUnknowLoadedItems(SitObject item, List<SitObject> list)
        {
            // Only the first VM root on a path is taken, because IsVMHierarchy is already true for
            // everything under it.
            if (!item.IsVMHierarchy && IsVMRoot(item)) // we found a VM Root Folder
            {
                item.IsVMHierarchy = true;
                // For example Level 3 becomes 3 << 16 = 196608.
                item.Level <<= 16; // ItemLevel * 2^16 - item level, considering that sibling folders may have 2^16 objects under each of them.

                // mark all parent folders as parts of VM folder hierarchy, it is needed for propagating management folder objects
                // to both objects in VMCaches folder and UnstructuredData, at the same time we don't want get permissions from UnstructuredData to VMCaches directly!
                for (var fo = item.Parent; fo != null && !fo.IsVMHierarchy; fo = fo.Parent)
                {
                    fo.IsVMHierarchy = true;
                    // Each ancestor keeps its level in the low bits and gets a copy in the high
                    // bits, e.g. 2 becomes 2 + 131072 = 131074.
                    fo.Level += (fo.Level << 16);
                }

                list.Add(item);
            }
            else
            {
                // Adds 1 outside the VM hierarchy and 65536 inside it.
                item.Level += 1 << (item.IsVMHierarchy ? 16 : 0); // item level = item level * 2^16 (if item belongs to VM hierarchy) + item.ParentLevel (if item belongs to VM hierarchy or not)
            }

            // mark IsVMHierarchy and re-calculate Level for children
            foreach (SitObject child in item.Children)
            {
                child.IsVMHierarchy = item.IsVMHierarchy;
                // Children are set before recursion, which then adds the child's own increment;
                // outside the VM hierarchy a child ends at its parent's Level plus 1.
                child.Level = item.IsVMHierarchy ? child.Level + item.Level : item.Level;
            }

            // recursively iterate hierarchy
            foreach (SitObject child in item.Children)
            {
                gatherUnknowLoadedItems(child, list);
            }
        }

        /// <summary>
        /// Unknown field names are ignored; bool.Parse throws unless the value is True or False,
        /// with case ignored.
        /// </summary>
        private void MapVmProperty(SitObjectPermission permission, string name, string value)
        {
            switch (name)
            {
                case "PRINCIPALS":
                    // The principal is created by whichever of PRINCIPALS or ISGROUP comes first,
                    // so their order does not matter.
                    if (permission.Principal == null)
                    {
                        permission.Principal = new SitPrincipal();
                    }
                    permission.Principal.Name = AD_Utils.UnescapeString(value);
                    break;
                case "ISGROUP":
                    if (permission.Principal == null)
                    {
                        permission.Principal = new SitPrincipal();
                    }
                    permission.Principal.IsGroup = bool.Parse(value);
                    break;
                case "ROLE":
                    permission.RoleId = value;
                    break;
                case "BPROPAGATE":
                    permission.Propagate = bool.Parse(value);
                    break;
            }
        }

        /// <summary>
        /// Registers the principal of the permission and returns true.
        /// </summary>
        bool KnowPermissionPrincipalAsGroup(SitObjectPermission permission, System.Collections.Generic.HashSet<string> knownFolders)
        {
            // The key joins the name and the flag, e.g. "DOM\\G1\\True"; lookups ignore case.
            string searchId = string.Format("{0}\\{1}", permission.Principal.Name, permission.Principal.IsGroup);

            // The first permission for a key registers its principal; later ones have their
            // Principal replaced by that instance, so all of them share one object and one Id.
            if (!PermissionPrincipals.TryGetValue(searchId, out SitPrincipal existingPrincipal))
            {
                permission.Principal.Id = searchId;
                PermissionPrincipals[searchId] = permission.Principal;

                // known situation when DA (Data Access) has parent references broken preventing them to be connected to its domain folder
                // in following code we use unknown "DOMAIN\PRINCIPAL" to resolve and know its FOLDER structure
                // in the end they will be connected to the known folder structure. Here we do the following:
                // * the list of unknown principal folder is put into collection, which later will be passed to the these principals for updating parent reference

                int slashIndex = permission.Principal.Name.LastIndexOf('\\');

                if (slashIndex != -1)
                {                  
                    // For "DOM\\G1" this takes "DOM"; names without a backslash add nothing.
                    var principalParent = permission.Principal.Name.Substring(0, slashIndex); // only domain name

                    if (knownFolders.Add(principalParent))
                    {
                        Trace.TraceInformation("Unknown principal " + principalParent + " found from script.");
                    }
                }
            }
            else
            {
                permission.Principal = existingPrincipal;
            }

            // Returns true on every path.
            return true;
        }

        /// <summary>
        /// Rewrites m_guid and m_strObjectPath in place; domains must pass through first so
        /// foldersToFix holds their mapping before their containers and groups are handled.
        /// </summary>
        private void KeyValueMapping(CRVMObject crvmObject, System.Collections.Generic.HashSet<string> DomainLocalGroupIds, Dictionary<string, string> foldersToFix)
        {
            if (crvmObject.Type == "DOMAIN") // getting Domain And check for Domain Local Group path
            {
                // Due to the fact that special permissions are made on folders that are copies from origin folders
                // which such as 'Builtin', 'Domain Controller'.  The fix maps that for permission processing.
                // We pass full path of the domain local group
                var path = crvmObject.Path;

                // Without the property the path itself is used, so fix is false and nothing is
                // rewritten.
                var defaultDomainName = crvmObject.Properties.Where(propname => propname.Name == "PARSER_FOREST_DEFAULTDOMAINNAME").SingleOrDefault()?.Value ?? path;

                bool fix = !path.Equals(defaultDomainName, StringComparison.OrdinalIgnoreCase);

                foreach (var domainLocalPath in DomainLocalGroupIds)
                {
                    if (domainLocalPath.Equals(path, StringComparison.OrdinalIgnoreCase) && fix)
                    {
                        Trace.TraceWarning("Domain Local Group " + path + " was found from DA for domain name: " + defaultDomainName + ". Group domain is mapped with domain DN to identify folder");

                        crvmObject.m_guid = crvmObject.m_guid.Replace("FOLDER\\" + path, "FOLDER\\" + defaultDomainName);
                        crvmObject.m_strObjectPath = crvmObject.m_strObjectPath.Replace((path ?? string.Empty), (defaultDomainName ?? string.Empty));
                        // Add throws if the same domain path is recorded twice.
                        foldersToFix.Add(path, defaultDomainName);
                        break;
                    }
                }
            }

            if (crvmObject.Type == "CONTAINER" || crvmObject.Type == "GROUP") 
            {
                // Change namespace
                var path = crvmObject.Path.Split('\\')[0];
                
                // The first path segment is looked up; e.g. with mapping A to B, a container path
                // "A\\Users" becomes "B\\Users", and the trailing backslash keeps other names that
                // only start with A unchanged.
                if (foldersToFix.TryGetValue(path, out string value))
                {
                    crvmObject.m_guid = crvmObject.m_guid.Replace("FOLDER\\" + path + @"\", "FOLDER\\" + value + @"\");
                    crvmObject.m_strObjectPath = crvmObject.m_strObjectPath.Replace(path + @"\", value + @"\");
                }
            }
        }

        /// <summary>
        /// Flattens group membership depth first: each child is listed, and child groups are
        /// expanded first; the shared processedGroups set stops repeat visits, so a group reached
        /// again, through a loop or a second route, goes to CycleGroups and is not expanded. The
        /// list can hold duplicates, which the caller filters.
        /// </summary>
        IEnumerable<SitObject> ProcessAddingMember(SitObject group, System.Collections.Generic.HashSet<SitObject> processedGroups)
        {
            var folderChildren = new List<SitObject>();

            foreach (var child in group.Children)
            {
                if (child.IsGroup())
                {
                    if (processedGroups.Add(child)) // VMA-8310 : VMA reports incorrect resultant permissions of groups: differs from those ACLs set in file system
                    {
                        folderChildren.AddRange(ProcessAddingMember(child, processedGroups));
                    }
                    else // group contains cycle in child groups. Add cycled group to CycleGroups to avoid rigths propogate into it during propogate permissions & cout sensitive files
                    {
                        Trace.TraceInformation("Group '" + group.Path + "' -> '" + child.Path);

                        CycleGroups.Add(child);
                    }
                }

                folderChildren.Add(child);
            }

            return folderChildren;
        }

        void PropagatePermissionsFor(SitObject parent, SitObject object1, bool isRoot)
        {
            // A ROOTFOLDERS node replaces the parent passed down to its subtree.
            if (object1.Type == "ROOTFOLDERS")
            {
                parent = object1;
            }

            List<SitObject> children = new List<SitObject>();
            System.Collections.Generic.HashSet<SitObject> keepPathObjects = new System.Collections.Generic.HashSet<SitObject>();

            foreach (var nchild in object1.Children)
            {
                // Matching children are collected first and removed after the loop, since removing
                // from Children while iterating it would throw.
                if (object1.Type == "ROOTFOLDERS" && nchild.Type == StringLookup.be(-1973192710) && Regex.IsMatch(nchild.Name, "^Deletion Protection|^Management|^Alerting|^Integration|^Retention Policies|^Security", RegexOptions.IgnoreCase)
                    || (object1.Type == StringLookup.be(-1973195473) && (nchild.Type == StringLookup.be(-1973195463) || nchild.Type == "MACHINESET")
                    || object1.Type == StringLookup.be(-1973195450) && nchild.Type == StringLookup.be(-1973195463)))
                {
                    children.Add(nchild);

                    if (object1.Type == "ROOTFOLDERS" && nchild.Type == StringLookup.be(-1973192710) && Regex.IsMatch(nchild.Name, StringLookup.be(-1973195415), RegexOptions.IgnoreCase))
                    {
                        // Children of the nodes matched here keep their current paths in the
                        // updatePath call below.
                        keepPathObjects.UnionWith(nchild.Children);
                    }
                }
            }

            foreach (var child in children)
            {
                // The removed node leaves SitObjects and its parent, and its children move up to
                // object1.
                SitObjects.Remove(child.Id);
                object1.Children.Remove(child);
                TraceHelper.TraceVerbose(string.Format("Removing {0}, Parent: {1}, re-linking children...", child, object1));
                child.Children.All(o =>
                {
                    object1.Children.Add(o);
                    o.Parent = object1;
                    return true;
                });
            }

            // Type rewrites run in this order, and the isRoot rewrite comes last, so the root
            // always ends with that type.
            if (object1.Type == StringLookup.be(-1973195473))
            {
                object1.Type = StringLookup.be(-1973195350);
            }
            if (object1.Type == StringLookup.be(-1973195450))
            {
                object1.Type = StringLookup.be(-1973195334);

                foreach (var item in object1.Children.Where(x => x.Type == "MACHINESET"))
                {
                    item.Type = StringLookup.be(-1973195350);
                }
            }
            if (object1.Type == StringLookup.be(-1973194228))
            {
                object1.Type = StringLookup.be(-1973195316);
            }
            if (isRoot)
            {
                object1.Type = StringLookup.be(-1973195283);
            }

            // Paths of children are rebuilt from their parent's path, and each child that has
            // children is handled by a recursive call of this method, which repeats the removal
            // and retyping one level down.
            updatePath(object1, false, keepPathObjects, child => PropagatePermissionsFor(parent, child, false));
        }

        /// <summary>
        /// Removes every descendant id from SitObjects, but not the id of the node passed in.
        /// </summary>
        void RemoveFromSitObjects(SitObject sitObject)
        {
            foreach (var child in sitObject.Children)
            {
                SitObjects.Remove(child.Id);
                RemoveFromSitObjects(child);
            }
        }

        public void PropagatePermissions()
        {
            if (Root == null)
            {
                // Analyze must have found a MACHINE object first.
                throw new Exception("Root Folder is missed! Unable to propagate permissions!");
            }

            SitObject parentGlobalPermissionStub = new SitObject();
            // A null Id keeps the stub's set out of AclBag in PropagatePermissionsFrom.
            parentGlobalPermissionStub.Id = null; // that is why GetParentId doesn't work
            parentGlobalPermissionStub.Children.Add(Root);

            // assign global permissions object to each group already present in the object bag
            foreach (var globalPermission in GlobalPermissions.Values) // there we don't need to combine global permission between
                                                                       // each object - its the same in aforegiven hierarchy
            {
                // Global permissions sit on the stub so they flow to Root and below like any
                // parent's permissions.
                parentGlobalPermissionStub.Permissions.Add(globalPermission);
            }

            PropagatePermissionsFrom(parentGlobalPermissionStub);

            TraceHelper.TraceVerbose(string.Format("Permissions bag count: {0}", PermissionsBag.Count));

            foreach (var permission in PermissionsBag.Values)
            {
                TraceHelper.TraceVerbose("Permission bag with : " + VerbosePermission(permission));
            }
        }

        private string VerbosePermission(SitObjectPermission permission)
        {
            // Requires Principal.Id to be a key of PermissionPrincipals and RoleId a key of Roles,
            // or the indexers throw.
            string traceString = "[ Principal:{0} | Role:{1} | Owner:{2} | IsInherited:{3} | IsDirectInheritance:{4} ]";

            object[] objs = new object[5];
            objs[0] = PermissionPrincipals[permission.Principal.Id].Name;
            objs[1] = Roles[permission.RoleId].Name;
            objs[2] = permission.Owner;
            objs[3] = permission.IsInherited;
			objs[4] = permission.IsDirectInheritance;
			return string.Format(traceString, objs);
        }

        /// Propagate permission and store regroup identical sets to save some space        
        void PropagatePermissionsFrom(SitObject parent)
        {
            // Walks depth first: records the node's permission set in AclBag, gives each child the
            // node's propagating permissions, then recurses, so call depth equals tree depth.
            TraceHelper.TraceDebug(string.Format("Propagating from direct parent {0} ", parent));

            // VMA 8110 : Acl Compression consumes a lot of time 
            m_okToUpdateStatus();

            if (parent.Id != null && !AclBag.Contains(new ACL(parent.Permissions)))
            {
                AclBag.Add(new ACL(parent.Permissions));
            }

            foreach (var child in parent.Children)
            {
                TraceHelper.TraceVerbose(string.Format("Processing a child [Parent: {0}]", child));

                // From here on in this loop, permissions are taken from the grandparent, including
                // for the remaining children.
                if (parent.Type == StringLookup.be(-1973194228) && child.Type == StringLookup.be(-1973194201))
                {
                    TraceHelper.TraceVerbose("Removing Root folder from process on " + parent.Parent.Id + " : " + parent.Parent.Path);
                    parent = parent.Parent;
                }

                foreach (var perm in parent.Permissions.Where(x => x.Propagate))
                {
                    // A child permission for the same principal blocks inheritance when the parent
                    // permission has no Owner or both Owners share IsVMHierarchy; a child
                    // permission with null Owner never matches an owned parent permission.
                    if (child.Permissions.Any(p => p.Principal.Id == perm.Principal.Id
                            && ((perm.Owner != null && p.Owner?.IsVMHierarchy == perm.Owner.IsVMHierarchy) || perm.Owner == null)))
                    {
                        TraceHelper.TraceVerbose("SKIPPING UPDATED PERMISSIONS : " + VerbosePermission(perm));
                    }
                    else
                    {
                        // Inherited copies are deduplicated through PermissionsBag by key, so
                        // children sharing an inherited permission point to one instance.
                        var inherited = new SitObjectInheritedPermission(perm, true);
                        SitObjectPermission permissionInBag;

                        if (!PermissionsBag.TryGetValue(inherited.GetKey(), out permissionInBag))
                        {
                            TraceHelper.TraceDebug("Propagating : " + VerbosePermission(inherited));
                            PermissionsBag.Add(inherited.GetKey(), inherited);
                            permissionInBag = inherited;
                        }

                        // The check keeps a child from holding the same bag instance twice when it
                        // is reached again.
                        if (!child.Permissions.Contains(permissionInBag))
                        {
                            TraceHelper.TraceDebug("Setting propagated : " + VerbosePermission(inherited));
                            child.Permissions.Add(permissionInBag);

                        }
                        else
                        {
                            TraceHelper.TraceDebug("SKIPPING ADDING DUPLICATE : " + permissionInBag.GetKey());
                        }
                    }
                }

                PropagatePermissionsFrom(child);
            }
        }

        void updatePath(SitObject object1, bool isRoot, System.Collections.Generic.HashSet<SitObject> keepPathObjects, Action<SitObject> processChild)
        {
            foreach (var child in object1.Children)
            {
                // Nodes without a Parent and nodes in keepPathObjects keep their paths.
                if (child.Parent != null && // only user with own domain go there
                    (keepPathObjects == null || !keepPathObjects.Contains(child)))
                {
                    // With isRoot the path comes from object1, otherwise from the child's own
                    // Parent, e.g. "H\\F" plus name "X" gives "H\\F\\X".
                    child.Path = (isRoot ? object1.Path : child.Parent.Path) + '\\' + child.Name;
                }

                if (child.Children.Any())
                {
                    // When a callback is given, only the callback descends into the child;
                    // otherwise this method recurses with the same arguments.
                    if (processChild != null)
                    {
                        processChild(child);
                    }
                    else
                    {
                        updatePath(child, isRoot, keepPathObjects, null);
                    }
                }
            }
        }
    }
}
