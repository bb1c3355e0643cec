/*
 * Turns a security descriptor into Permission records in three passes. First, each trustee in the
 * DACL gets its effective access from an Authz check on a copy whose inherit-only flags are
 * cleared and whose owner is the Null SID, and trustees granted nothing are dropped. Next, each
 * AccessDenied CommonAce of the original DACL is copied as a deny record with its raw mask. Last,
 * the owner alone is checked against a copy with an empty DACL and becomes an owner record. All
 * checks share one Authz resource manager and one effective access manager.
 */
using Ellavan.Common.EffectiveAccess;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using Ellavan.ADA.ActiveDirectory.Services;

namespace Ellavan.O365.ExchangeOnline.StateInTime.Permissions
{
    public class MailboxPermissionsProcessor : IPermissionProvider, IDisposable
    {
        /// <summary>
        /// Built in the constructor over the same local resource manager that each per-SID client
        /// context uses.
        /// </summary>
        private AuthzEffectiveAccessManager _effectiveAccessManager;
        private AuthzResourceManager _resourceManager;

        public MailboxPermissionsProcessor()
        {
            _resourceManager = new AuthzLocalResourceManager();
            _effectiveAccessManager = new AuthzEffectiveAccessManager(_resourceManager);
        }

        public Collection<Permission> GetPermissions(RawSecurityDescriptor descriptor, EffectiveAccessRequest request)
        {
            var permissions = new Collection<Permission>();

            var sddl = descriptor.GetSddlForm(AccessControlSections.All);
            foreach (var result in GetSidsToAccess(sddl, request))
            {
                // The response holds a single entry, so First() is that trustee's granted mask.
                // The empty GUID makes the manager treat it as a Standard permission.
                permissions.Add(new Permission(result.Key, result.Value.Entries.First().GrantedAccessMask, Guid.Empty));
            }
            

            // Deny ACEs are read from the original descriptor, inherit-only ones included, and are
            // not Authz-evaluated. A SID with several deny ACEs yields several deny records.
            foreach (var genAce in descriptor.DiscretionaryAcl)
            {
                if (genAce.AceType == AceType.AccessDenied)
                {
                    if (genAce is CommonAce cAce)
                    {
                        permissions.Add(new Permission(cAce.SecurityIdentifier, cAce.AccessMask, Guid.Empty, isDeny: true));
                    }
                }
            }

            var ownerAce = GetOwnerAce(sddl);
            // Only the owner is evaluated, against a descriptor with no ACEs, so any rights found
            // come from ownership itself.
            if (ownerAce.Owner != null)
            {
                var list = new List<SecurityIdentifier>();
                list.Add(ownerAce.Owner);

                foreach (var result in GetSidsToAccess(ownerAce, request, list))
                {
                    permissions.Add(new Permission(result.Key, result.Value.Entries.First().GrantedAccessMask, Guid.Empty, isOwner: true));
                }
            }

            return permissions;
        }
        private IDictionary<SecurityIdentifier, EffectiveAccessResponse> GetSidsToAccess(string sddl, EffectiveAccessRequest request)
        {
            var ace = GetAce(sddl);

            var trustees = ace.DiscretionaryAcl.UniqueSids();

            // Replacing the owner keeps a trustee that owns the object from picking up the owner's
            // implicit rights in this pass; the owner pass reports those instead.
            ace.Owner = WellKnownSecurityPrincipal.Null;

            return GetSidsToAccess(ace, request, trustees);
        }

        /// <summary>
        /// Keeps the owner but drops the group and every DACL entry. Entries are removed from the
        /// end so the remaining indexes stay valid.
        /// </summary>
        private static RawSecurityDescriptor GetOwnerAce(string sddl)
        {
            var ace = new RawSecurityDescriptor(sddl);
            ace.Group = null;
            for (int i = ace.DiscretionaryAcl.Count - 1; i >= 0; --i)
            {
                ace.DiscretionaryAcl.RemoveAce(i);
            }
            return ace;
        }

        private EffectiveAccessResponse GetSidsToAccess(SecurityIdentifier sid, RawSecurityDescriptor ace, EffectiveAccessRequest request)
        {
            // A fresh client context is created for each SID and disposed after its single check.
            using (var clientContext = new AuthzUserClientContext(_resourceManager, sid, false))
            {
                return GetAccessPermissionGrant(clientContext, ace, request);
            }
        }

        private EffectiveAccessResponse GetAccessPermissionGrant(AuthzClientContext clientContext, RawSecurityDescriptor ace, EffectiveAccessRequest userInputs)
        {
            // Only the first Default-level entry of the request is sent, so the result describes
            // the object as a whole.
            ObjectType loopAction = userInputs.Entries.FirstOrDefault(e => e.Level == ObjectTypeLevel.Default);

            return CreateObjectTypeEffectiveAccess(_effectiveAccessManager.GetEffectiveAccess(clientContext, ace,
                new EffectiveAccessRequest()
                {
                    Entries = { loopAction }
                }));
        }

        private static EffectiveAccessResponse CreateObjectTypeEffectiveAccess(
            EffectiveAccessResponse effectiveAccessResponse)
        {
            var result = new EffectiveAccessResponse();
            // Keeps just the first entry, and First throws InvalidOperationException if the
            // manager returns none.
            result.Entries.Add(effectiveAccessResponse.Entries.First());
            return result;
        }

        private static RawSecurityDescriptor GetAce(string sddl)
        {
            var ace = new RawSecurityDescriptor(sddl);
            for (int i = ace.DiscretionaryAcl.Count - 1; i >= 0; --i)
            {
                if (!(ace.DiscretionaryAcl[i] is KnownAce genAce))
                {
                    continue;
                }
                // An access check on the object itself skips inherit-only ACEs, so clearing the
                // flag makes them count toward the trustee's rights.
                if ((genAce.AceFlags & AceFlags.InheritOnly) == AceFlags.InheritOnly)
                {
                    genAce.AceFlags &= ~AceFlags.InheritOnly;
                }
            }
            return ace;
        }

        private static RawSecurityDescriptor GetAceByInheritence(string sddl, bool isInherited)
        {
            var ace = new RawSecurityDescriptor(sddl);
            for (int i = ace.DiscretionaryAcl.Count - 1; i >= 0; --i)
            {
                if (!(ace.DiscretionaryAcl[i] is KnownAce genAce))
                {
                    continue;
                }
                if (genAce.IsInherited != isInherited)
                {
                    ace.DiscretionaryAcl.RemoveAce(i);
                }
            }
            return ace;
        }

        private IDictionary<SecurityIdentifier, EffectiveAccessResponse> GetSidsToAccess(RawSecurityDescriptor ace, EffectiveAccessRequest request, IEnumerable<SecurityIdentifier> trustees)
        {
            SecurityIdentifier key = null;
            var result = new Dictionary<SecurityIdentifier, EffectiveAccessResponse>();
            foreach (var kvp in trustees)
            {
                key = kvp;
                EffectiveAccessResponse value = GetSidsToAccess(key, ace, request);
                if (WriteSpecific(value) == false)
                {
                    continue;
                }

                // Dictionary.Add throws on a repeated SID, so trustees must be distinct. The
                // callers pass either the DACL's UniqueSids or a single owner.
                result.Add(key, value);
            }
            return result;
        }

        private static bool WriteSpecific(EffectiveAccessResponse effectiveAccessResponse)
        {
            // A response counts only if some entry grants a mask above zero, so trustees with
            // nothing granted are left out.
            if (effectiveAccessResponse.Entries.Any(e => e.GrantedAccessMask > 0))
            {
                return true;
            }

            return false;
        }

        public void Dispose()
        {
            _effectiveAccessManager?.Dispose();
        }
    }
}
