/*
 * Converts an SDDL string into an IConfRepSecurityValue made of one security entry per principal.
 * One of two permission processors turns the parsed descriptor into Permission records.
 * CreateSecurityValue then groups those records by SID, merges each SID's non-owner records into a
 * single entry and keeps owner records as separate entries. Each SID is resolved to a
 * SecurityPrincipal through the Exchange Online snapshot, and a SID that no lookup matches yields
 * no entry.
 */
using Ellavan.O365.ExchangeOnline.StateInTime.Permissions;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using Ellavan.Common.EffectiveAccess;
using Ellavan.Common.StateInTimeUpload;
using Ellavan.Auditing;
using Ellavan.O365.MailboxPermissions.Snapshot;
using Ellavan.ADA.ExchangeServer;
using Ellavan.ADA.ActiveDirectory.Services;

namespace Ellavan.O365.ExchangeOnline.StateInTime
{
    public class MailboxPermissionsManager
    {
        /// <summary>
        /// Snapshot used only by ConvertTo to map SIDs to principals.
        /// </summary>
        private readonly IExchangeOnlineSnapshot _exchangeService;
        private IPermissionProvider _mbxPermissionsProcessor = new MailboxFolderPermissionsProcessor();
        private IPermissionProvider _permissionsProcessor = new MailboxPermissionsProcessor();
        private IAuthzEffectiveAccessRequestProvider _recipientSchemaProvider = new AuthzEffectiveAccessRequestSchemaProvider();

        public MailboxPermissionsManager(IExchangeOnlineSnapshot snapshot)
        {
            _exchangeService = snapshot;
        }

        /// <summary>
        /// The RawSecurityDescriptor constructor throws on malformed SDDL.
        /// GetMailboxFolderPermissions below differs only in using the folder processor instead of
        /// the mailbox one.
        /// </summary>
        public IConfRepSecurityValue GetMailboxPermissions(string sddl)
        {
            var permissions = _permissionsProcessor.GetPermissions(new RawSecurityDescriptor(sddl), _recipientSchemaProvider.CreateRequest(string.Empty));

            return CreateSecurityValue(permissions);
        }

        public IConfRepSecurityValue GetMailboxFolderPermissions(string sddl)
        {
            var permissions = _mbxPermissionsProcessor.GetPermissions(new RawSecurityDescriptor(sddl), _recipientSchemaProvider.CreateRequest(string.Empty));

            return CreateSecurityValue(permissions);
        }

        #region Private

        /// <summary>
        /// Records are grouped by SID in order of first appearance. Within a group, each owner
        /// record becomes its own Explicit entry. The first non-owner record that resolves to a
        /// principal starts the combined entry. Each later record ORs its rights into that entry's
        /// single permission: deny records go to the deny mask, the rest to the access mask.
        /// Example: allow 0x1 then deny 0x4 for one SID give one entry with access 0x1 and deny
        /// 0x4. Its type and object GUID come from the first record only.
        /// </summary>
        private IConfRepSecurityValue CreateSecurityValue(Collection<Permission> permissions)
        {
            var repSecurityKey = new ConfRepSecurityValue();

            foreach (var permissionGroup in permissions.GroupBy(p => p.Sid))
            {
                // Combined non-owner entry for the current SID, covering allow and deny alike. It
                // stays null while the SID does not resolve, so such a SID adds nothing.
                ConfRepSecurityEntry deny = null;
                foreach (var permission in permissionGroup)
                {
                    if (permission.Owner)
                    {
                        var cre = CreateSecurityEntry(permission);
                        // First() reaches the one permission GetPermissions builds, and an owner
                        // record with no granted rights is dropped.
                        if (cre != null && cre.Permissions.First().GrantedAccessMask != 0)
                        {
                            repSecurityKey.SecurityEntries.Add(cre);
                        }

                        continue;
                    }

                    if (deny == null)
                    {
                        deny = CreateSecurityEntry(permission);
                    }
                    else
                    {
                        if (permission.Deny)
                        {
                            deny.Permissions.First().GrantedDenyMask |= permission.Rights;
                        }
                        else
                        {
                            deny.Permissions.First().GrantedAccessMask |= permission.Rights;
                        }
                    }
                }
                if (deny != null)
                {
                    repSecurityKey.SecurityEntries.Add(deny);
                }
            }

            return repSecurityKey;
        }

        /// <summary>
        /// Returns null when ConvertTo finds no principal. The type starts as Allowed, becomes
        /// Explicit for owner records, and becomes Inherited only for non-owner inherited records,
        /// so ownership wins over inheritance.
        /// </summary>
        private ConfRepSecurityEntry CreateSecurityEntry(Permission permission)
        {
            ConfRepSecurityEntry repSecurityEntry = null;
            if (ConvertTo(permission.Sid) != null)
            {
                repSecurityEntry = new ConfRepSecurityEntry(GetPermissions(permission))
                {
                    SecurityPrincipal = ConvertTo(permission.Sid),
                    Type = ConfSecurityEntryType.Allowed
                };

                if (permission.Owner)
                {
                    repSecurityEntry.Type = ConfSecurityEntryType.Explicit;
                }
                else if (permission.Inherited)
                {
                    repSecurityEntry.Type = ConfSecurityEntryType.Inherited;
                }
            }

            return repSecurityEntry;
        }

        /// <summary>
        /// Tries sources in a fixed order and returns the first match: mailboxes, group subjects,
        /// security principals, unified groups, then unmapped principals; it returns null when none
        /// match. A group subject that is also in the membership snapshot is returned as
        /// MembershipManager.RemoveDistribution's result. Otherwise the group subject becomes a
        /// principal built from its Exchange object id.
        /// </summary>
        public SecurityPrincipal ConvertTo(SecurityIdentifier sid)
        {
            var mailbox = this._exchangeService.Mailboxes.FindBySid(sid.Value);
            if (mailbox != null)
            {
                return new SecurityPrincipal { Guid = mailbox.Info.ExchangeObjectId, Sid = sid };
            }

            if (this._exchangeService.GroupSubjects.TryGetFirstBySid(sid.Value, out var groupSubject))
            {
                var sg = this._exchangeService.MembershipSnapshot.FindByGuid(groupSubject.ExchangeObjectId);
                if (sg != null)
                {
                    return MembershipManager.RemoveDistribution(sg.Info);
                }

                return new SecurityPrincipal { Guid = groupSubject.ExchangeObjectId, Sid = sid };
            }

            var psp = this._exchangeService.SecurityPrincipals.FindBySecurityIdentifier(sid);
            if (psp != null)
            {
                return new SecurityPrincipal { Guid = psp.ExchangeObjectId, Sid = sid };
            }

            var ug = this._exchangeService.UnifiedGroups.FindBySid(sid.Value);
            if (ug != null)
            {
                return new SecurityPrincipal { Guid = ug.Mailbox.Guid, Sid = sid };
            }

            var umg = this._exchangeService.UnmappedPrincipals.FindByIdentity(sid.Value);
            if (umg != null)
            {
                return new SecurityPrincipal { Guid = umg.Id, Sid = sid };
            }

            return null;
        }

        /// <summary>
        /// Builds a one-element list, which the First() calls above rely on. An empty object GUID
        /// gives a Standard permission with an empty name, and any other GUID gives an Extended
        /// one. Rights go to the deny mask for deny records and to the access mask otherwise, never
        /// both.
        /// </summary>
        private static System.Collections.Generic.List<IConfRepPermission> GetPermissions(Permission permission)
        {
            IConfRepPermission repPermission = new ConfRepPermission
            {
                ObjectGuid = permission.Guid,
                Name = permission.Guid == Guid.Empty ? string.Empty : PSConstants.PermissionsNames.OptionalGuid,
                Type = permission.Guid == Guid.Empty ? ConfRepPropertyType.Standard : ConfRepPropertyType.Extended
            };

            if (permission.Deny)
            {
                repPermission.GrantedDenyMask = permission.Rights;
            }
            else
            {
                repPermission.GrantedAccessMask = permission.Rights;
            }

            return new System.Collections.Generic.List<IConfRepPermission> { repPermission };
        }

        /// <summary>
        /// Releases both processors, and the null-conditional calls tolerate either one being null.
        /// </summary>
        public void Dispose()
        {
            _mbxPermissionsProcessor?.Dispose();
            _permissionsProcessor?.Dispose();
        }
        #endregion
    }
}
