/*
 * Defines a tree of consumers for collected data: the collect consumer hands out farm, principal
 * and membership consumers, a farm consumer hands out web application consumers, and a site
 * collection consumer hands out a SharePoint user consumer.
 */
using System;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects;

namespace Ellavan.Spa.Sit.Collect.Consumer
{
    interface ICollectConsumer : IDisposable
    {
        IFarmConsumer GetFarmConsumer(STFarm farm);
        IPrincipalConsumer GetPrincipalConsumer();
        IMembershipConsumer GetMembershipConsumer();
    }

    interface IFarmConsumer : IDisposable
    {
        IWebApplicationConsumer GetWebApplicationConsumer(STWebApplication webApplication,
            System.Collections.Generic.IDictionary<string, int> snapshotAlternateUrlIdMap);
    }
        
    interface ISiteCollectionConsumer : Ellavan.Common.Sit.Consumer.IDisposableConsumer<SiteContentObject>
    {
        ISharePointUserConsumer GetSharePointUserConsumer();
    }
       
}
