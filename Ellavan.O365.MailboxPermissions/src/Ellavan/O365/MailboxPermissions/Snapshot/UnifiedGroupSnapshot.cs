/*
 * Presents group mailboxes as UnifiedGroup objects. Each mailbox from the group mailbox snapshot
 * is joined with its Office365Group from the membership snapshot, matched on the mailbox's
 * ExternalDirectoryObjectId. The Contains methods answer from the group mailbox snapshot alone.
 * Enumeration wraps that snapshot's enumerator in a UnifiedGroupEnumerator, which calls back into
 * FindByIdentity. When a group is built, its member and owner ids are rewritten in place using the
 * mailbox and security principal snapshots.
 */
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.O365.AzureAd.MsGraph;
using System;
using System.Collections.Generic;
using Ellavan.Common.MicrosoftGraph;
using Ellavan.ADA.ExchangeServer;

namespace Ellavan.O365.MailboxPermissions.Snapshot
{
    public class UnifiedGroupSnapshot : Snapshot<UnifiedGroup>, IUnifiedGroupSnapshot
    {
        private readonly IMailboxSnapshot _groupMailboxSnapshot;
        private readonly IUnifiedGroupMembershipSnapshot _groupSnapshot;
        private readonly IMailboxSnapshot _mailboxSnapshot;
        private readonly ISecurityPrincipalSnapshot _securityPrincipalSnapshot;

        /// <summary>
        /// groupMailboxSnapshot and mailboxSnapshot share a type. The first is searched for the
        /// groups themselves, the second for member and owner ids.
        /// </summary>
        public UnifiedGroupSnapshot(
            IMailboxSnapshot groupMailboxSnapshot,
            IMailboxSnapshot mailboxSnapshot, 
            IUnifiedGroupMembershipSnapshot groupSnapshot,
            ISecurityPrincipalSnapshot securityPrincipalSnapshot)
        {
            this._groupMailboxSnapshot = groupMailboxSnapshot;
            this._mailboxSnapshot = mailboxSnapshot;
            this._groupSnapshot = groupSnapshot;
            this._securityPrincipalSnapshot = securityPrincipalSnapshot;
        }

        /// <summary>
        /// Returns null for a null mailbox. Otherwise it always builds a UnifiedGroup, even when no
        /// Office365Group matched, and Group is then left as the lookup's out value.
        /// </summary>
        private UnifiedGroup FromMailbox(Mailbox mbx)
        {
            if (mbx != null)
            {
                if (_groupSnapshot.FindByIdentity(mbx.Info.ExternalDirectoryObjectId, out var grp))
                {
                    FormatGroupMemberIds(grp.Members);
                    FormatGroupMemberIds(grp.Owners);
                }
                return new UnifiedGroup(mbx, grp);
            }
            return null;
        }

        /// <summary>
        /// For each entry, a mailbox with a matching object id replaces Id with that mailbox's
        /// Guid. Failing that, a security principal matched by external id replaces it with its
        /// ExchangeObjectId. Otherwise Id stays as it was.
        /// </summary>
        private void FormatGroupMemberIds(IEnumerable<MsGraphDirectoryObject> entries)
        {
            foreach (var obj in entries)
            {
                var mbx = _mailboxSnapshot.FindByObjectId(obj.Id);
                if (mbx != null)
                {
                    obj.Id = mbx.Guid;
                    continue;
                }

                if (_securityPrincipalSnapshot.TryFindByExternalObjectId(obj.Id, out var su))
                {
                    obj.Id = su.ExchangeObjectId;
                    continue;
                }
            }
        }

        public bool ContainsExchangeId(Guid identity)
        {
            return this._groupMailboxSnapshot.ContainsExchangeId(identity);
        }

        public bool ContainsExternalId(Guid identity)
        {
            return this._groupMailboxSnapshot.ContainsExternalId(identity);
        }

        public override bool Contains(string identity)
        {
            return this._groupMailboxSnapshot.Contains(identity);
        }

        public bool ContainsDispName(string name)
        {
            return this._groupMailboxSnapshot.ContainsDispName(name);
        }

        public bool ContainsSid(string sid)
        {
            return this._groupMailboxSnapshot.ContainsSid(sid);
        }

        public override IEnumerator<UnifiedGroup> GetEnumerator()
        {
            return new UnifiedGroupEnumerator(this._groupMailboxSnapshot.GetEnumerator(), this);
        }

        public UnifiedGroup FindBySid(string sid)
        {
            var mbx = this._groupMailboxSnapshot.FindBySid(sid);
            return this.FromMailbox(mbx);
        }

        public UnifiedGroup FindByIdentity(Guid identity)
        {
            var mbx = this._groupMailboxSnapshot.FindByObjectId(identity);
            return this.FromMailbox(mbx);
        }
    }
}
