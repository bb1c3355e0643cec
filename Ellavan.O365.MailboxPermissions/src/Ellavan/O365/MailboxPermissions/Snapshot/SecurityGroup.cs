/*
 * Wraps an Active Directory group as an Exchange object. It exposes the group through Info and
 * derives Identity from the group's Guid, formatted as a string.
 */
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.ExchangeServer;
using System;

namespace Ellavan.O365.MailboxPermissions.Snapshot
{
    public class SecurityGroup : PSExchangeObject
    {
        private readonly Group group;

        public Group Info
        {
            get
            {
                return this.group;
            }
        }

        public override string Identity
        {
            get
            {
                return ((SecurityPrincipal)this.Info).Guid.ToString(StringTable.ev(530506358));
            }
        }

        public SecurityGroup(Group group)
        {
            this.group = group;
        }
    }
}
