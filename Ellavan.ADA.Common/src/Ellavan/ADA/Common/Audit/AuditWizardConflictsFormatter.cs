/*
 * Reuses all conflict formatting from AutoAuditConflictsFormatter and swaps only the message
 * template for wizard text.
 */
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.ADA.Common.Audit
{
	public class AuditWizardConflictsFormatter : AutoAuditConflictsFormatter
	{
		protected override string conflictMessage
		{
			get { return ADCR_AuditResourcesUI.AuditWizardConflictDetectedMessage; }
		}
	}
}
