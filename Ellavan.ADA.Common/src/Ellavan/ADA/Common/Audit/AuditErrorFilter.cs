/*
 * Decides whether an audit service record is suppressed: the domain's omit list is loaded once at
 * construction, and a record matches when either its message or its location appears in that list.
 */
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.ADA.Common.Audit
{
	public class AuditErrorFilter : IErrorFilter<ServiceRecord>
	{
		private IOmitContainer omitContainer;

		public AuditErrorFilter(string domainName)
		{
			omitContainer = new ListContainersLoader(domainName, null).OmitReportErrorsContainer();
		}

		public bool FilterError(ServiceRecord error)
		{
			if (omitContainer.Contains(error.Message))
			{
				return true;
			}
			return omitContainer.Contains(error.Location);
		}
	}
}
