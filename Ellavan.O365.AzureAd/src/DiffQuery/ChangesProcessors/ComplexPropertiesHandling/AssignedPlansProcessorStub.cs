/*
 * Claims the assignedPlans property but returns an empty list, so a detail routed here yields no
 * change entries at all.
 */
using System.Collections.Generic;
using Ellavan.Common.AzureApi.GraphApi.Models.MsGraphDataModel;
using Ellavan.Common.Services;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.DiffQuery.ChangesProcessors.ComplexPropertiesHandling
{
    internal class AssignedPlansProcessorStub : ComplexPropertyProcessorBase
    {
        public override string PropertyName => "assignedPlans";

        public override IEnumerable<AzureAdChangeDetail> HandleProperty(AzureAdChangeDetail detail)
        {
            return new List<AzureAdChangeDetail>();
        }
    }
}
