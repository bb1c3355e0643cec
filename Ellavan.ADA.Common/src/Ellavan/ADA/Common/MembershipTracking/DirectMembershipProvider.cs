/*
 * Builds a one-level membership view of a directory object found by SID. The object's member
 * attribute is parsed into principals, and each member's type is resolved through a GUID-keyed
 * property store. Members are added to the result as Group or SecurityPrincipal entries. Nested
 * groups become entries but are never expanded, since GetMember does not call itself. A
 * GUID-to-type cache persists across calls, so later groups that list the same member skip the
 * storage read.
 */
using System;
using System.Linq;
using System.Security.Principal;
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Data;

namespace Ellavan.ADA.Common.MembershipTracking
{
    public class DirectMembershipProvider : MembershipProvider, IDisposable
    {
        private readonly IObjectPropertiesReadOnlyStorage<SecurityIdentifier> _storage;
        private readonly IObjectPropertiesReadOnlyStorage<Guid> _objectGuidStorage;
        private readonly PrimaryGroupProvider _provider;
        /// <summary>
        /// When true, members whose resolved type is not a group are left out of the result.
        /// </summary>
        private readonly bool _groupsOnly;

        /// <summary>
        /// Maps member GUID to normalized object type; the code reads null as never looked up and
        /// an empty string as looked up with no usable type.
        /// </summary>
        private LruCache<Guid, string> _idsToType = new LruCache<Guid, string>(20000000);

        public DirectMembershipProvider(IObjectPropertiesReadOnlyStorage<SecurityIdentifier> sidStorage,
            IObjectPropertiesReadOnlyStorage<Guid> guidStorage, PrimaryGroupProvider provider, bool groupsOnly = false)
        {
            _storage = sidStorage;
            _objectGuidStorage = guidStorage;
            _provider = provider;
            _groupsOnly = groupsOnly;
        }

        public override Group GetMembership(SecurityIdentifier objectSID)
        {
            TraceHelper.TraceVerbose($"Get membership [{objectSID}]", objectSID);
            Group member = null;
            // Only the first property set stored for the SID is used; an unknown SID or one
            // rejected by ObjectFilter.IsCollectible returns null rather than an empty group.
            var objProps = _storage.GetObjectProperties(objectSID).FirstOrDefault();
            if (objProps != null && ObjectFilter.IsCollectible(objProps))
            {
                member = GetMember(objProps);
            }

            return member;
        }

        private Group GetMember(IObjectPropertiesContext props)
        {
            var members = props.GetPropertyValue(PropertyNames.Members);
            var group = CreateGroup(props);
            _provider.SetPrimaryGroupPrincipals(group);
            foreach (var principal in MemberExtendedParser.ParseSecurityPrincipals(members))
            {
                // Three cases follow from this value: a cached type, the cached empty marker, or
                // no entry, which reads storage and then fills the cache.
                var id = _idsToType.Get(principal.Guid);
                if (!string.IsNullOrEmpty(id))
                {
                    if (id.EqualsOrdinalIgnoreCase(ObjectType.Group))
                    {
                        // A cache hit builds the entry from the parsed GUID and SID only, so no
                        // name is set, unlike the first lookup, which builds from stored
                        // properties.
                        group.Members.Add(new Group { Guid = principal.Guid, Sid = principal.Sid, ObjectType = id });
                    }
                    else if (!_groupsOnly)
                    { 
                        group.Members.Add(new SecurityPrincipal { Guid = principal.Guid, Sid = principal.Sid, ObjectType = id });
                    }
                }
                else if (id == string.Empty && !_groupsOnly)
                {
                    group.Members.Add(principal);
                }
                else if (id == null)
                {
                    // Example: a GUID seen for the first time whose stored type TypeManager maps
                    // to a group becomes a Group from its properties, and its type is cached, so
                    // the next group listing that GUID takes the branch above.
                    var principalPropsAll = _objectGuidStorage.GetObjectProperties(principal.Guid);
                    var principalProps = principalPropsAll?.FirstOrDefault();
                    if (principalProps == null)
                    {
                        // A member with no stored properties is kept as parsed and marked empty,
                        // so storage is not read for it again.
                        group.Members.Add(principal);
                        _idsToType.Add(principal.Guid, string.Empty);
                        continue;
                    }

                    id = principalProps.GetPropertyValue(PropertyNames.ObjectType);
                    if (string.IsNullOrEmpty(id))
                    {
                        group.Members.Add(principal);
                        _idsToType.Add(principal.Guid, string.Empty);
                        continue;
                    }

                    // The raw type is normalized before comparison and caching, so the cache holds
                    // only normalized types or the empty marker.
                    id = TypeManager.GetObjectType(id);

                    if (id.EqualsOrdinalIgnoreCase(ObjectType.Group))
                    {
                        group.Members.Add(CreateGroup(principalProps));
                    }
                    else if (!_groupsOnly)
                    {
                        var groupMember = FillPrincipalFromContext(principalProps, principal.Sid);
                        group.Members.Add(groupMember);
                    }

                    _idsToType.Add(principal.Guid, id);
                }
            }

            return group;
        }

        /// <summary>
        /// Returns null when the context has no object type; otherwise it names the principal from
        /// the context but uses the SID passed in.
        /// </summary>
        private static SecurityPrincipal FillPrincipalFromContext(IObjectPropertiesContext context,
            SecurityIdentifier sid)
        {
            SecurityPrincipal securityPrincipal = null;
            var objectType = context.GetPropertyValue(PropertyNames.ObjectType);
            if (!string.IsNullOrEmpty(objectType))
            {
                objectType = TypeManager.GetObjectType(objectType);
                if (objectType.EqualsOrdinalIgnoreCase(ObjectType.Group))
                {
                    securityPrincipal = new Group
                    {
                        Sid = sid,
                        Guid = context.ObjectId,
                        ObjectType = objectType,
                        Name = context.GetPropertyValue(PropertyNames.Name)
                    };
                }
                else
                {
                    securityPrincipal = new SecurityPrincipal
                    {
                        Sid = sid,
                        Guid = context.ObjectId,
                        ObjectType = objectType,
                        Name = context.GetPropertyValue(PropertyNames.Name)
                    };
                }
            }

            return securityPrincipal;
        }

        #region IDisposable

        public void Dispose()
        {
            _idsToType = null;
        }

        #endregion
    }
}
