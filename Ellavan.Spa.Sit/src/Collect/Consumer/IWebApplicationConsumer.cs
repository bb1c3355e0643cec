/*
 * Web application level of the consumer tree, handing out a site collection consumer for one site
 * collection and its SharePoint groups.
 */
using System.Collections.Generic;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects.Principals;

namespace Ellavan.Spa.Sit.Collect.Consumer
{
    interface IWebApplicationConsumer
    {
        ISiteCollectionConsumer GetSiteCollectionConsumer(STSiteCollection siteCollection, IEnumerable<SharePointGroup> groupProvider);
    }
}
