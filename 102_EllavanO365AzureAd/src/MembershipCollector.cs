using System;
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.Common.AzureApi;

namespace Ellavan.O365.AzureAd
{
    /// <summary>
    /// Holds only the handler; no collection logic is defined in this type.
    /// </summary>
    public class MembershipCollector : IMembershipCollector<Group>
    {
        private readonly Action<Group> _handler;

        public MembershipCollector(Action<Group> handler)
        {
            _handler = handler;
        }
    }
}
