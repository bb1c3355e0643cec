/*
 * Pairs a group mailbox with its Office365Group record and converts the pair into Active Directory
 * style Group or SecurityPrincipal values. The constructor reads Identity from the mailbox, so the
 * mailbox must not be null, while the group may be null. Both conversions copy Guid, distinguished
 * name, type, name and SID from the mailbox's Info. Only ToGroup also adds members, one
 * SecurityPrincipal per group member Id.
 */
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.ExchangeServer;
using Ellavan.O365.AzureAd.MsGraph;
using Ellavan.Common.MicrosoftGraph;

namespace Ellavan.O365.MailboxPermissions.Snapshot
{
    public class UnifiedGroup : PSExchangeObject
    {
        private Mailbox _mailbox;
        private Office365Group _group;

        public UnifiedGroup(Mailbox mbx, Office365Group group)
        {
            this.Identity = mbx.Identity;
            this.Mailbox = mbx;
            this.Group = group;
        }


        public Mailbox Mailbox
        {
            get => this._mailbox;
            set => this._mailbox = value;
        }

        public Office365Group Group
        {
            get => this._group;
            set => this._group = value;
        }

        /// <summary>
        /// When the object comes from UnifiedGroupSnapshot, member Ids have already been rewritten
        /// to mailbox or Exchange object Guids, so the member principals carry those ids.
        /// </summary>
        public Group ToGroup()
        {
            var result = new Group
            {
                Guid = this.Mailbox.Guid,
                DistinguishedName = this.Mailbox.Info.DistinguishedName,
                ObjectType = this.Mailbox.Info.Type,
                Name = this.Mailbox.Info.Name,
                Sid = this.Mailbox.Info.SecurityIdentifier
            };
            if (this.Group != null)
            {
                foreach (var item in this.Group.Members)
                {
                    result.Members.Add(new SecurityPrincipal {Guid = item.Id});
                }
            }
            return result;
        }

        public SecurityPrincipal ToSecurityPrincipal()
        {
            var result = new SecurityPrincipal
            {
                Guid = this.Mailbox.Guid,
                DistinguishedName = this.Mailbox.Info.DistinguishedName,
                ObjectType = this.Mailbox.Info.Type,
                Name = this.Mailbox.Info.Name,
                Sid = this.Mailbox.Info.SecurityIdentifier
            };
            return result;
        }
    }
}
