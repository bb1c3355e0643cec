/*
 * Configures the shared summary handler creator for Active Directory, supplying the AD
 * change-to-report-node converter, the AD collector product info and resource text, and the
 * collector's display name for reporting.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.NodeHelpers;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Workflow.Common;

namespace Ellavan.ADA.ActiveDirectory.Workflow
{
    public class AdSummaryHandlerCreator : SummaryHandlerCreator
    {
        public AdSummaryHandlerCreator() : base(new ActiveDirectoryChangeToReportNodeConverter(ProductInfo.ProductId),
                                       ProductInfo.ActiveDirectoryCollectorInfo,
                                       UntranslatableRes.adcr)
        {
            ReportingDisplayName = ProductInfo.ActiveDirectoryCollectorInfo.ProductDisplayName;
        }
    }
}
