// Lost from the tree; written from their callers (DiffQueryPageProcessor, DiffQueryWorkflowManager,
// ExtendedDiffPropertyProcessorBase) and their bases: the Azure AD Graph and Microsoft Graph
// variants that add nothing to their bases, and the licence-assignment-state processor.
using System;
using System.Collections.Generic;
using Ellavan.O365.AzureAd.DiffQuery.ChangesProcessors.ComplexPropertiesHandling;
using Ellavan.O365.AzureAd.Snapshot;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.DiffQuery.ChangesProcessors
{
    /// <summary>The common changes of the Azure AD Graph query, as the base processes them.</summary>
    internal class CommonChangesProcessor : CommonChangesProcessorBase
    {
        public CommonChangesProcessor(AzureAdQueryHelper queryHelper, RealTimeStorage snapshotStorage) : base(queryHelper, snapshotStorage)
        {
        }
    }

    /// <summary>The extended properties of the Azure AD Graph query, with the base's processors.</summary>
    internal class ExtendedDiffPropertyProcessor : ExtendedDiffPropertyProcessorBase
    {
        public ExtendedDiffPropertyProcessor(IEnumerable<Sku> skus, Action<string> logMessage = null) : base(skus, logMessage)
        {
        }
    }

    /// <summary>The extended properties of the Microsoft Graph query, with the base's processors.</summary>
    internal class MsGraphExtendedDiffPropertyProcessor : ExtendedDiffPropertyProcessorBase
    {
        public MsGraphExtendedDiffPropertyProcessor(IEnumerable<Sku> skus, Action<string> logMessage = null) : base(skus, logMessage)
        {
        }
    }
}

namespace Ellavan.O365.AzureAd.DiffQuery.ChangesProcessors.ComplexPropertiesHandling
{
    /// <summary>
    /// The user's licenseAssignmentStates: their licences are reported through assignedLicenses
    /// (AssignedLicensesProcessor), so this property adds no detail of its own, as
    /// AssignedPlansProcessorStub does for assignedPlans.
    /// </summary>
    internal sealed class LicenseAssignmentStateProcessor : ComplexPropertyProcessorBase
    {
        public LicenseAssignmentStateProcessor(IEnumerable<Sku> skus, Action<string> logMessage) : base(logMessage)
        {
        }

        public override string PropertyName => "licenseAssignmentStates";

        public override IEnumerable<AzureAdChangeDetail> HandleProperty(AzureAdChangeDetail propertyChange)
        {
            return new List<AzureAdChangeDetail>();
        }
    }
}
