/*
 * Contract that takes an IGraphApiConnection and a sequence of Office365Group objects and returns
 * a sequence of Office365Group.
 */
using System.Collections.Generic;

using Ellavan.Common.AzureApi;

namespace Ellavan.O365.AzureAd.MsGraph
{
    public interface IOffice365MembershipCollector
    {
        IEnumerable<Office365Group> Collect(IGraphApiConnection connection, IEnumerable<Office365Group> groups);
    }
}
