/*
 * Turns an object's SDDL security descriptor into a report value of per-trustee permission entries
 * for one object type. For each trustee in the descriptor, the local Authz engine computes
 * effective access for a request built for that object type. It queries the object, property-set
 * and property levels separately, merges the results, then folds in deny ACEs that name the
 * trustee. Explicit ACEs, inherited ACEs and the owner are evaluated in three separate passes
 * against differently trimmed copies of the descriptor. A trustee is kept only if it is found in
 * the domain snapshot and holds some granted or denied right.
 */
using Ellavan.Auditing;
using Ellavan.Common.ActiveDirectory;
using Ellavan.Common.EffectiveAccess;
using Ellavan.Common.Services;
using Ellavan.Common.StateInTimeUpload;
using Ellavan.ADA.Common.Configurations;
using Ellavan.ADA.Common.MembershipTracking;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.Interop;
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.Interop.CrossDomain;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using DirectorySecurity = System.DirectoryServices.ActiveDirectorySecurity;
using ObjectType = Ellavan.Common.EffectiveAccess.ObjectType;

namespace Ellavan.ADA.Common.DBReporting
{
    /// <summary>
    /// Per-call state lives only in locals, so one instance can process many descriptors; the Authz
    /// managers, providers and snapshot are fixed at construction.
    /// </summary>
    public class EffectiveAccessManager : IDisposable
    {
        AuthzEffectiveAccessManager m_effectiveAccessManager;
        /// <summary>
        /// Shared by the effective access manager and by every AuthzUserClientContext created per
        /// SID, so both work against the same resource manager.
        /// </summary>
        AuthzResourceManager m_resourceManager;
        DomainSnapshot m_snapshot;
        IAuthzEffectiveAccessRequestProvider m_requestProvider;
        /// <summary>
        /// Built from the same schema and control-access-rights configuration as the property-set
        /// provider below; this one maps response entries to named permissions, while the other
        /// tells which property set a property belongs to.
        /// </summary>
        PermissionInfoProvider m_permissionsInfo;
        PropertySetInfoProvider m_propertySetInfo;
        IMembershipProvider m_membershipProvider;

        public EffectiveAccessManager(
            IAuthzEffectiveAccessRequestProvider provider,
            ActiveDirectorySchema schema,
            ControlAccessRightsCollection configuration,
            IMembershipProvider membershipProvider,
            DomainSnapshot snapshot)
        {
            m_resourceManager = new AuthzLocalResourceManager();
            m_effectiveAccessManager = new AuthzEffectiveAccessManager(m_resourceManager);
            m_requestProvider = provider;
            m_permissionsInfo = new PermissionInfoProvider(schema, configuration);
            m_propertySetInfo = new PropertySetInfoProvider(schema, configuration);
            m_membershipProvider = membershipProvider;
            m_snapshot = snapshot;
        }

        /// <summary>
        /// The Null SID is reported only in a forest root domain; elsewhere ProcessDacl skips it.
        /// </summary>
        private static readonly SecurityIdentifier NullSid = new SecurityIdentifier(WellKnownSidType.NullSid, null);
        private SecurityIdentifier DomainSid { get { return m_snapshot.DomainInfo.Sid; } }

        internal IConfRepSecurityValue BuildSecurityValue(string objectType, string descriptorString)
        {
            var securityValue = new ConfRepSecurityValue();

            // One request per object type is reused by all three passes below.
            var effectiveAccessRequest = m_requestProvider.CreateRequest(objectType);

            // DACL
            securityValue.SecurityEntries.AddRange(ProcessDacl(descriptorString, effectiveAccessRequest, false));
            // Explicit and inherited ACEs go through separate passes, so a trustee named in both
            // kinds yields two entries, each reflecting only the ACEs of its own kind.
            securityValue.SecurityEntries.AddRange(ProcessDacl(descriptorString, effectiveAccessRequest, true));

            // Owner

            var secDesc = CreateRawSecurityDescriptorWithOnlyOwner(descriptorString);
            // The owner is evaluated against a descriptor whose DACL has been emptied, so any
            // access reported for it stems from ownership rather than from ACEs.
            if (secDesc.Owner != null)
                securityValue.SecurityEntries.AddRange(ProcessDacl(secDesc, effectiveAccessRequest, new List<SecurityIdentifier> { secDesc.Owner }, ConfSecurityEntryType.Owner));

            return securityValue;
        }

        /// <summary>
        /// The string here is the SDDL descriptor; ACEs of the other inheritance kind and
        /// foreign-domain account SIDs are dropped first, then every distinct SID left is evaluated
        /// against that trimmed descriptor.
        /// </summary>
        private IList<IConfRepSecurityEntry> ProcessDacl(string objType, EffectiveAccessRequest request, bool isInherited)
        {
            var dacl = NormalizeRawSecurityDescriptor(objType, DomainSid, isInherited);
            var sids = new List<SecurityIdentifier>(SidExtensions.ToDistinctSids(dacl.DiscretionaryAcl));
            return ProcessDacl(dacl, request, sids, isInherited ? ConfSecurityEntryType.Inherited : ConfSecurityEntryType.Explicit);
        }

        static RawSecurityDescriptor CreateRawSecurityDescriptorWithOnlyOwner(string securityDescriptor)
        {
            var sd = new RawSecurityDescriptor(securityDescriptor) {Group = null};
            // Walking backwards keeps the indices still to be visited valid after each removal;
            // the owner and SACL stay as parsed.
            for (var i = sd.DiscretionaryAcl.Count - 1; i >= 0; --i)
                sd.DiscretionaryAcl.RemoveAce(i);
            return sd;
        }

        private IList<IConfRepPermission> CalculateEffectiveAccess(SecurityIdentifier sid, RawSecurityDescriptor sd, EffectiveAccessRequest request)
        {
            IList<IConfRepPermission> permissions;
            // With no request for the object type nothing is computed, and the empty list later
            // makes ProcessDacl drop the trustee.
            if (request == null)
                return new List<IConfRepPermission>();
            // The client context is built for the SID alone and is disposed once both the grant
            // calculation and the deny pass are done.
            using (var userContext = new AuthzUserClientContext(m_resourceManager, sid, false))
            {
                permissions = CalculateEffectiveAccess(userContext, sd, request);
                // The Authz results carry only granted masks, so deny masks are added afterwards
                // from the descriptor's own ACEs.
                ProcessDenyAcl(permissions, sid, sd);
            }
            return permissions;
        }

        private IList<IConfRepPermission> CalculateEffectiveAccess(AuthzClientContext clientContext, RawSecurityDescriptor descriptor, EffectiveAccessRequest request)
        {
            var domainObject = request.Entries.FirstOrDefault(o => o.Level == ObjectTypeLevel.Object);
            // When the object-level entry has an empty id, no access is computed and an empty list
            // is returned.
            if (domainObject.ObjectId != Guid.Empty)
            {
                // Calculate effective access for the object itself
                var requestWithDomainObjectOnly = new EffectiveAccessRequest();
                requestWithDomainObjectOnly.Entries.Add(domainObject);
                // The object is queried alone first so its own mask is not influenced by extra
                // entries in the list.
                var domainResponse = m_effectiveAccessManager.GetEffectiveAccess(clientContext, descriptor, requestWithDomainObjectOnly);

                // Calculate effective access for the object and its property sets
                requestWithDomainObjectOnly.Entries.AddRange(request.Entries.Where(o => o.Level == ObjectTypeLevel.PropertySet));
                // The same request, now holding the object plus every property set, gives the
                // property-set results.
                var objectResponse = m_effectiveAccessManager.GetEffectiveAccess(clientContext, descriptor, requestWithDomainObjectOnly);
                
                // Calculate effective access for the object and its properties
                requestWithDomainObjectOnly.Entries.Clear();
                requestWithDomainObjectOnly.Entries.Add(domainObject);
                // An empty-GUID property-set entry is placed between the object and the
                // properties, so the properties sit one level below a property set without being
                // grouped under any real one; grants made through their real sets are merged later
                // in ConvertToConfRepPermissions.
                requestWithDomainObjectOnly.Entries.Add(new ObjectType { ObjectId = Guid.Empty, Level = ObjectTypeLevel.PropertySet });
                requestWithDomainObjectOnly.Entries.AddRange(request.Entries.Where(o => o.Level == ObjectTypeLevel.Property));
                var domainLevelOnlyResponse = m_effectiveAccessManager.GetEffectiveAccess(clientContext, descriptor, requestWithDomainObjectOnly);

                return ConvertToConfRepPermissions(CalculateObjectEffectiveAccess(domainResponse, objectResponse, domainLevelOnlyResponse));
            }
            return new List<IConfRepPermission>();
        }

        private static EffectiveAccessResponse CalculateObjectEffectiveAccess(EffectiveAccessResponse domainResponse, EffectiveAccessResponse objectResponse, EffectiveAccessResponse domainLevelOnlyResponse)
        {
            // Takes the object entry from the object-only query, the property sets from the second
            // query and the properties from the third; First() expects the object-only response to
            // hold at least one entry.
            var response = new EffectiveAccessResponse { Entries = { domainResponse.Entries.First() } };
            response.Entries.AddRange(objectResponse.Entries.Where(p => p.ObjectType.Level == ObjectTypeLevel.PropertySet));
            response.Entries.AddRange(domainLevelOnlyResponse.Entries.Where(p => p.ObjectType.Level == ObjectTypeLevel.Property));
            return response;
        }

        private IList<IConfRepPermission> ConvertToConfRepPermissions(EffectiveAccessResponse response)
        {
            var reportPermissions = new List<IConfRepPermission>();
            // ToDictionary throws if two property-set entries share an id.
            var propertyEntries = response.Entries.Where(p => p.ObjectType.Level == ObjectTypeLevel.PropertySet).ToDictionary(p => p.ObjectType.ObjectId);
            foreach (var entry in response.Entries)
            {
                foreach (var permissionInfo in m_permissionsInfo.Resolve(entry))
                {
                    var guid = permissionInfo.Guid;
                    if (entry.ObjectType.Level == ObjectTypeLevel.Object)
                    {
                        // The object-level permission is stored with an empty GUID, which
                        // ProcessDenyAcl relies on to find it.
                        guid = Guid.Empty;
                    }
                    var confRepPermission = new ConfRepPermission
                    {
                        GrantedAccessMask = entry.GrantedAccessMask,
                        ObjectGuid = guid,
                        Name = permissionInfo.Name,
                        Type = (ConfRepPropertyType)permissionInfo.Type
                    };
                    Guid propertyGuid;
                    // A property that belongs to a set also gets the set's granted mask, e.g. own
                    // mask 0x10 and set mask 0x20 give 0x30.
                    if (m_propertySetInfo.IsPartOfPropertySet(entry, out propertyGuid))
                    {
                        ObjectTypeEffectiveAccess propertyEntry;
                        if (propertyEntries.TryGetValue(propertyGuid, out propertyEntry))
                        {
                            confRepPermission.GrantedAccessMask |= propertyEntry.GrantedAccessMask;
                        }
                    }
                    reportPermissions.Add(confRepPermission);
                }
            }
            return reportPermissions;
        }

        /// <summary>
        /// Adds to each permission's deny mask the rights of deny ACEs in the descriptor that name
        /// this SID, leaving granted masks unchanged.
        /// </summary>
        private static void ProcessDenyAcl(IList<IConfRepPermission> permissions, SecurityIdentifier sid, RawSecurityDescriptor sd)
        {
            if (!permissions.Any())
                return;

            var denyAces = new List<ActiveDirectoryAccessRule>();

            var ds = new DirectorySecurity();
            // Only the DACL is carried over through SDDL, so its rules can be read with object
            // types and inheritance decoded.
            ds.SetSecurityDescriptorSddlForm(sd.GetSddlForm(AccessControlSections.Access), AccessControlSections.Access);
            // Explicit and inherited rules are both read, with identities as SIDs so they can be
            // compared as strings; only deny rules naming exactly this SID and applying to the
            // object itself (All, SelfAndChildren, None) are kept, so denies on groups the trustee
            // belongs to are not matched.
            foreach (ActiveDirectoryAccessRule rule in ds.GetAccessRules(true, true, typeof(SecurityIdentifier)))
                if (rule.AccessControlType == AccessControlType.Deny && rule.IdentityReference.Value == sid.Value)
                    if (rule.InheritanceType == ActiveDirectorySecurityInheritance.All ||
                        rule.InheritanceType == ActiveDirectorySecurityInheritance.SelfAndChildren ||
                        rule.InheritanceType == ActiveDirectorySecurityInheritance.None)
                        denyAces.Add(rule);

            if (denyAces.Any())
            {
                // The object-level entry, marked by the empty GUID set in
                // ConvertToConfRepPermissions.
                var fullReadPermission = permissions.FirstOrDefault(p => p.ObjectGuid == Guid.Empty);
                foreach (var denyAce in denyAces)
                {
                    // An object-specific deny marks the matching permission and also the
                    // object-level entry; e.g. denying 0x20 on one property sets 0x20 on that
                    // property and on the object entry, leaving the others untouched.
                    if (denyAce.ObjectType != Guid.Empty)
                    {
                        foreach (var effectiveAccess in permissions)
                        {
                            if (effectiveAccess.ObjectGuid == denyAce.ObjectType)
                            {
                                effectiveAccess.GrantedDenyMask |= (int)denyAce.ActiveDirectoryRights;
                                if (fullReadPermission != null)
                                {
                                    fullReadPermission.GrantedDenyMask |= (int)denyAce.ActiveDirectoryRights;
                                }
                            }
                        }
                    }
                    else
                    {
                        // A deny with no object type applies to every permission.
                        foreach(var effectiveAccess in permissions)
                        {
                            effectiveAccess.GrantedDenyMask |= (int)denyAce.ActiveDirectoryRights;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parses a fresh copy of the descriptor and trims its DACL to one inheritance kind and to
        /// the snapshot's domain.
        /// </summary>
        private static RawSecurityDescriptor NormalizeRawSecurityDescriptor(string securityDescriptor, SecurityIdentifier domainSid, bool leaveInheritedAces)
        {
            var sd = new RawSecurityDescriptor(securityDescriptor);

            for (var i = sd.DiscretionaryAcl.Count - 1; i >= 0; --i)
            {
                var ace = sd.DiscretionaryAcl[i] as KnownAce;
                // Entries that are not KnownAce carry no readable SID or inherited flag and are
                // left in place.
                if (ace == null)
                    continue;
                // && binds tighter than ||, so an ACE goes when its inherited flag differs from
                // the requested kind, or when it names an account SID from another domain;
                // well-known SIDs stay whatever their domain, e.g. with false, an inherited ACE
                // and an explicit ACE for a foreign user are both removed.
                if (ace.IsInherited != leaveInheritedAces || ace.SecurityIdentifier.IsAccountSid() && ace.SecurityIdentifier.IsEqualDomainSid(domainSid) == false)
                    sd.DiscretionaryAcl.RemoveAce(i);
            }

            return sd;
        }

        IList<IConfRepSecurityEntry> ProcessDacl(RawSecurityDescriptor sd, EffectiveAccessRequest request, IEnumerable<SecurityIdentifier> sids, ConfSecurityEntryType type)
        {
            var entries = new List<IConfRepSecurityEntry>();
            foreach (var sid in sids)
            {
                if (!m_snapshot.DomainInfo.IsForestRootDomain && sid == NullSid)
                    continue;

                // Trustees absent from the snapshot produce no entry.
                var securityEntry = m_snapshot.Storage.SecurityIdentifierStorage.GetObjectProperties(sid)?.FirstOrDefault();
                if (securityEntry == null)
                {
                    TraceHelper.TraceVerbose("Security Entry with SID {0} was not found in the snapshot. It will be ignored", sid.Value);

                    continue;
                }

                var objectClass = securityEntry.GetPropertyValue(PropertyNames.ObjectClass);
                var objectType = string.Empty;
                // Without an objectClass, objectType stays empty and the trustee is treated as a
                // plain principal.
                if (!string.IsNullOrEmpty(objectClass))
                    objectType = TypeManager.GetObjectType(objectClass);

                SecurityPrincipal principal;
                if (objectType == DbObjectTypes.Group)
                {
                    var group = m_membershipProvider.GetMembership(sid);
                    // The membership provider's group object is preferred; if it returns none, a
                    // Group with only GUID and SID is built.
                    principal = group != null ? (SecurityPrincipal)group : new Group { Guid = securityEntry.ObjectId, Sid = sid };
                }
                else
                    principal = new SecurityPrincipal { Guid = securityEntry.ObjectId, Sid = sid };

                var effectiveAccess = CalculateEffectiveAccess(sid, sd, request);
                // The principal is resolved before access is known, but an entry is added only
                // when some permission carries a granted or denied right.
                if (HasPermissions(effectiveAccess))
                {
                    var entry = new ConfRepSecurityEntry { Type = type, SecurityPrincipal = principal };
                    effectiveAccess.ForEach(p => entry.Permissions.Add(p));
                    entries.Add(entry);
                }
            }
            return entries;
        }

        private static bool HasPermissions(IList<IConfRepPermission> permissions)
        {
            // A permission counts only when a granted or deny mask is greater than zero.
            IConfRepPermission p = permissions.FirstOrDefault(a => a.GrantedAccessMask > 0 || a.GrantedDenyMask > 0);
            return p != null;
        }

        public void Dispose()
        {
            // Releases the Authz effective access manager created in the constructor.
            m_effectiveAccessManager?.Dispose();
        }
    }
}
