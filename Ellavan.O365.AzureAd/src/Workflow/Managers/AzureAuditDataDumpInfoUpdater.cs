/*
 * Fills a null or empty ItemName on an Azure AD change with the item name from the dump's
 * settings, and leaves an existing name unchanged.
 */
using Ellavan.Auditing.Workflow;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.Workflow.Managers
{
	public class AzureAuditDataDumpInfoUpdater : IAuditDataDumpInfoUpdater<AzureAdChange>
	{
		public void Update(DumpInfo dumpInfo, AzureAdChange auditData)
		{
			if (string.IsNullOrEmpty(auditData.ItemName))
			{
				auditData.ItemName = dumpInfo.ItemSettings.Name;
			}
		}
	}
}
