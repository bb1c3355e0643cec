/*
 * Finds the security group membership for a SID using only snapshot data. Recipients are checked
 * first, then security principals. A principal whose type is a group but which has no membership
 * entry gets a SecurityGroup built from its own fields.
 */
namespace Ellavan.O365.ExchangeOnline
{
    using System;
    using System.Security.Principal;

    using Ellavan.ADA.ActiveDirectory.Services;
    using Ellavan.Common.Services;
    using Ellavan.O365.MailboxPermissions.Snapshot;

    internal class SecurityGroupMembershipProvider : IMembershipProvider
    {
        private IExchangeOnlineSnapshot snapshot;
        public SecurityGroupMembershipProvider(IExchangeOnlineSnapshot snapshot)
        {
            this.snapshot = snapshot;
        }
        public SecurityGroup GetMembership(SecurityIdentifier sid)
        {
            var recipient = this.snapshot.Recipients.FindBySecurityIdentifier(sid);
            if (recipient != null)
            {
                // A recipient match ends the search even when the membership snapshot has no entry
                // for it. In that case null is returned without consulting security principals.
                return this.snapshot.MembershipSnapshot.FindByGuid(recipient.ExternalDirectoryObjectId);
            }

            var securityPrincipal = this.snapshot.SecurityPrincipals.FindBySecurityIdentifier(sid);
            if (securityPrincipal != null)
            {
                // Principals are matched to membership by ExchangeObjectId, whereas recipients use
                // ExternalDirectoryObjectId.
                var result = this.snapshot.MembershipSnapshot.FindByGuid(securityPrincipal.ExchangeObjectId);
                if (result != null)
                {
                    return result;
                }

                // RecipientTypeDetails is compared case-insensitively with the name of
                // Group.GroupType. Any other principal type falls through to null.
                if (securityPrincipal.RecipientTypeDetails.EqualsOrdinalIgnoreCase(Group.GroupType.ToString()))
                {
                    return new SecurityGroup(new Group
                    {
                        Guid = securityPrincipal.ExchangeObjectId,
                        Sid = sid,
                        DistinguishedName = securityPrincipal.DistinguishedName,
                        Name = securityPrincipal.Name,
                        ObjectType = securityPrincipal.RecipientTypeDetails
                    });
                }
            }

            return null;
        }
    }
}
