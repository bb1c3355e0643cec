// Lost from the tree; written from its caller (MsGraphApiWorkflowManager, when events go into
// several files) and its base: MsGraphEventProcessor already writes one file per response
// (ProcessResponseInternal) and retains them; this is that behaviour as it stands, beside
// MsGraphEventProcessorSingleFile, which keeps one file open instead.
using Ellavan.O365.AzureAd.ManagementApi;
using Ellavan.O365.AzureAd.MsGraph.Converter;

namespace Ellavan.O365.AzureAd.MsGraph
{
	class MsGraphEventProcessorMultipleFiles : MsGraphEventProcessor
	{
		public MsGraphEventProcessorMultipleFiles(
			string repository,
			MsGraphApiAzureAdConverter converter,
			IAuditLogEventFilter<MaapiAzureAdEvent> filter = null,
			int auditLogBackwardEventOverlap = 60)
			: base(repository, converter, filter, auditLogBackwardEventOverlap)
		{
		}
	}
}
