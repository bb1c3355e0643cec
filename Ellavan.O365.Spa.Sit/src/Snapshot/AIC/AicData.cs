// Written from its callers (AicDataProvider.Get builds it, DatabaseFacade uploads it): the access
// rows of one tenant's snapshot with the scan type and host name they are merged under.
using System.Collections.Generic;
using Ellavan.Common.SitLib.Upload.DataBase.Aic;

namespace Ellavan.O365.Spa.Sit.Snapshot.AIC
{
    internal class AicData
    {
        public AicData(IReadOnlyCollection<AicResourceAccess> resources, string scanType, string hostName)
        {
            Resources = resources;
            ScanType = scanType;
            HostName = hostName;
        }

        public IReadOnlyCollection<AicResourceAccess> Resources { get; }

        public string ScanType { get; }

        public string HostName { get; }
    }
}
