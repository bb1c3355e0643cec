/*
 * Configures summary handler creation for Group Policy with a change-to-node converter for the
 * Group Policy product id, the Group Policy collector info and a resource value.
 */
using Ellavan.ADA.AuditDataModel.Node;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Workflow.Common;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using NodeHelpers = Ellavan.ADA.GroupPolicy.NodeHelpers;

namespace Ellavan.ADA.GroupPolicy.Workflow
{
	internal class GpSummaryHandlerCreator : SummaryHandlerCreator
	{
		public GpSummaryHandlerCreator()
			: base(new NodeHelpers.GroupPolicyChangeToNodeConverter(ProductInfo.GroupPolicyProductId), ProductInfo.GroupPolicyCollectorInfo, UntranslatableRes.gpcr)
		{
			// The reporting display name is taken from the Active Directory collector, while
			// GetSubject below uses the Group Policy display name.
			this.ReportingDisplayName = ProductInfo.ActiveDirectoryCollectorInfo.ProductDisplayName;
		}

		protected override string GetSubject(AuditSystemCommonSettings container)
		{
			return ReportHelper.GetSubject(container.ContainerName, ProductInfo.GroupPolicyCollectorInfo.ProductDisplayName);
		}
	}
}
