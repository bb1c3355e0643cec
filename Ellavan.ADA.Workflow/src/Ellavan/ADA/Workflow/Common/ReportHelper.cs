using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Registry;
using Ellavan.ADA.Common.Resources;
using System.Linq;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Reporting.MailNotification.Common;

namespace Ellavan.ADA.Workflow.Common
{
	public static class ReportHelper
	{
		/// <summary>
		/// A ShortEmailSubjects registry value above zero replaces the formatted subject with a
		/// fixed short one that leaves out the domain and product name.
		/// </summary>
		public static string GetSubject(string domainName, string productDisplayName)
		{
			var mailSubject = string.Format(Ellavan.ADA.Common.Properties.Resources.EmailReportSubject, productDisplayName, domainName);
			if (Singleton<RegistryKeysManager>.Instance.ADChangeReporterKeys.ShortEmailSubjects > 0)
			{
				mailSubject = ADCR_RESOURCES.STR_MAIL_SHORT_SUBJ_ADMIN;
			}

			return mailSubject;
		}

		/// <summary>
		/// The collection state the item's log gives so far (added from ChangeHandlerFactory's calls):
		/// its records make the result as WorkflowResultBuilder builds it.
		/// </summary>
		public static CollectionState GetCollectionState(ILogger logger, string domainName)
		{
			var result = WorkflowResultBuilder.BuildResult(((ILoggerReader)logger).GetRecords().ToList(), false);
			System.Diagnostics.Trace.TraceInformation("Collection state of {0}: {1}", domainName, result.Status);
			return WorkflowStatusConverter.GetCollectionState(result.Status);
		}
	}
}
