/*
 * Immutable pair holding the subscription lists read from Microsoft Graph and from the Mso source;
 * a part is null when that source was not read. SpoLicenseCounter throws if MsoPart is null.
 */
using System.Collections.Generic;
using Ellavan.O365.Spa.AzureApi.Provisioning.Models;
using Ellavan.O365.Spa.Sit.SpoSubscriptions.Graph.Model;

namespace Ellavan.O365.Spa.Sit.SpoSubscriptions
{
    public class SubscriptionInfo
    {
	    readonly ICollection<SubscribedSku> msGraphPart;
	    readonly ICollection<Subscription> msoPart;

	    public SubscriptionInfo(ICollection<SubscribedSku> msGraphPart, ICollection<Subscription> msoPart)
	    {
		    this.msGraphPart = msGraphPart;
		    this.msoPart = msoPart;
	    }

	    public ICollection<SubscribedSku> MsGraphPart
	    {
		    get { return this.msGraphPart; }
	    }

	    public ICollection<Subscription> MsoPart
	    {
		    get { return this.msoPart; }
	    }
    }
}
