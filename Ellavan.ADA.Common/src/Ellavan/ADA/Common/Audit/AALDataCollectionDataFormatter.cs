/*
 * Formats Admin Audit Log warnings for data collection using the base class checks. It leaves out
 * ProcessAdminAuditLogEnabled, so a differing AdminAuditLogEnabled value adds no record here.
 */
using System.Collections.Generic;
using static Ellavan.ADA.Common.Exchange2010.EcrPowerShell;
using Ellavan.Auditing.Services;
using EllavanLogging = Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.ADA.Common.Audit
{
	public class AALDataCollectionDataFormatter : AALBaseDataFormatter
	{
		public AALDataCollectionDataFormatter(IAALSettingsWarningBuilder warningsBuilder)
			: base(warningsBuilder)
		{
		}

		/// <summary>
		/// The checks all append to one list, so records come out in this order: age limit, log
		/// level, cmdlets, parameters, excluded cmdlets.
		/// </summary>
		public override IList<EllavanLogging.ServiceRecord> FormatWarnings(AdminAuditLogConfig aalConfig, string fqdn)
		{
			var result = new List<EllavanLogging.ServiceRecord>();

			ProcessAdminAuditLogAgeLimit(aalConfig, fqdn, result);
			ProcessAdminAuditLogVerbose(aalConfig, fqdn, result);
			ProcessAdminAuditLogCmdlets(aalConfig, fqdn, result);
			ProcessAdminAuditLogParameters(aalConfig, fqdn, result);
			ProcessAdminAuditLogExcludedCmdlets(aalConfig, fqdn, result);

			return result;
		}
	}
}
