using System;
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.Common.AzureApi;

namespace Ellavan.O365.AzureAd
{
    /// <summary>
    /// Collects the members of groups one group at a time.
    /// </summary>
    public class MembershipCollector : IMembershipCollector<Group>
    {
        private readonly Action<Group> _handler;

        public MembershipCollector(Action<Group> handler)
        {
            _handler = handler;
        }

        /// <summary>
        /// Lost from the tree; written from its interface and MembershipBatchCollector: the groups
        /// are resolved one after the other (a batch of one) and each is handed to the handler.
        /// </summary>
        public void Collect(IGraphApiConnection connection, System.Collections.Generic.IEnumerable<Group> groups)
        {
            new MembershipBatchCollector(1, TimeSpan.Zero, _handler).Collect(connection, groups);
        }
    }
}
