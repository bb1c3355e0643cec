using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Registry;
using Ellavan.ADA.Common.Resources;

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
	}
}
