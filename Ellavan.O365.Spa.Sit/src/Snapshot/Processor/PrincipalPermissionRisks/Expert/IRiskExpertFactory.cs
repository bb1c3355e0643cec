/*
 * Supplies risk experts: the separate experts of a site collection, or a single compositor
 * IRiskExpert either for a site collection or for the shared data.
 */
using System.Collections.Generic;

namespace Ellavan.O365.Spa.Sit.Snapshot.Processor.PrincipalPermissionRisks.Expert
{
    interface IRiskExpertFactory
    {
        IEnumerable<IRiskExpert> GetSiteCollectionExperts(int siteCollectionId);

        IRiskExpert GetSiteCollectionExpertsCompositor(int siteCollectionId);

        IRiskExpert GetCommonExpertsCompositor();
    }
}
