/*
 * Configures the shared summary-handler base for the Exchange collector with an AD
 * change-to-report-node converter for this product id, the Exchange collector product info and its
 * display name.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.NodeHelpers;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Workflow.Common;

sealed class ExchangeSummaryHandlerCreator : SummaryHandlerCreator
{
    public ExchangeSummaryHandlerCreator() : base(new ActiveDirectoryChangeToReportNodeConverter(ProductInfo.ProductId),
                                                  ProductInfo.ExchangeCollectorInfo, 
                                                  UntranslatableRes.ecr)
    {
        ReportingDisplayName = ProductInfo.ExchangeCollectorInfo.ProductDisplayName;
    }
}
