/*
 * Pairs a list of security groups with a list of distribution groups, copying each input sequence
 * into its own collection once at construction.
 */
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.Common.Services;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Ellavan.O365.ExchangeOnline
{
    internal class MembershipEntry
    {
        private readonly Collection<Group> securityMembers = new Collection<Group>();
        private readonly Collection<Group> distributionMembers = new Collection<Group>();

        internal MembershipEntry(IEnumerable<Group> security, IEnumerable<Group> distribution)
        {
            Security.AddRange(security);
            Distribution.AddRange(distribution);
        }
         
        /// <summary>
        /// These properties hand out the stored collections themselves, so callers may change them
        /// later.
        /// </summary>
        internal Collection<Group> Security => securityMembers;

        internal Collection<Group> Distribution => distributionMembers;
    }
}
