/*
 * Builds auto-audit warnings for Admin Audit Log settings. Each getter takes its own message from
 * AuditMessagesUI. That message is then inserted as the argument of the shared
 * AutoAuditAALConflictDetectedMessage format.
 */
using System.Windows.Forms;

namespace Ellavan.ADA.Common.Audit
{
	public class AALAutoAuditWarningBuilder : IAALSettingsWarningBuilder
	{
		private readonly string _commonFormat =
			AuditMessagesUI.AutoAuditAALConflictDetectedMessage;

		public string GetAdminAuditLogExcludedCmdletsParameterWarning()
		{
			// The path is built from the running application's startup folder, so the warning
			// names the ListOfDisabledCommands.txt file shipped beside it.
			var path = Application.StartupPath + @"\Data\ListOfDisabledCommands.txt";
			// Formatting happens in two stages: the path goes into the specific message first, and
			// the result is then wrapped by FormatCommonMessage.
			var format = string.Format(
				AuditMessagesUI.AALExcludedCmdletsWarning, path);

			return FormatCommonMessage(format);
		}

		public string GetAdminAuditLogCmdletsParameterWarning()
		{
			return FormatCommonMessage(
				AuditMessagesUI.AALCmdletsWarning);
		}

		public string GetAdminAuditLogParametersParameterWarning()
		{
			return FormatCommonMessage(
				AuditMessagesUI.AALLogParametersWarning);
		}

		public string GetAdminAuditLogVerboseParameterWarning()
		{
			return FormatCommonMessage(
				AuditMessagesUI.AALLogLevelWarning);
		}

		public string GetAdminAuditLogAgeLimitParameterWarning(int ageLimit)
		{
			return FormatCommonMessage(
				string.Format(
					AuditMessagesUI.AALAgeLimitWarning, ageLimit));
		}

		public string GetAdminAuditLogEnabledParameterWarning()
		{
			return FormatCommonMessage(
				AuditMessagesUI.AALLogEnabledWarning);
		}

		/// <summary>
		/// The message is passed as an argument rather than as a format, so any braces inside it
		/// are printed as they are.
		/// </summary>
		private string FormatCommonMessage(string message)
		{
			var format = _commonFormat;

			return string.Format(format, message);
		}
	}
}
