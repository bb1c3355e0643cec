using System.Windows.Forms;

namespace Ellavan.ADA.Common.Audit
{
    /// <summary>
    /// Provides audit wizard warning messages
    /// </summary>
    public class AALAuditWizardWarningBuilder : IAALSettingsWarningBuilder
    {
        /// <summary>
        /// Gets the admin audit log excluded cmdlets parameter warning.
        /// </summary>
        public string GetAdminAuditLogExcludedCmdletsParameterWarning()
        {
            // The path is to a file under the application's startup folder and is inserted into
            // the excluded cmdlets message.
            var path = Application.StartupPath + @"\Data\ListOfDisabledCommands.txt";
            return string.Format(AuditMessagesUI.AuditWizardAALExcludedCmdletsWarning, path);
        }

        /// <summary>
        /// Gets the admin audit log cmdlets parameter warning.
        /// </summary>
        public string GetAdminAuditLogCmdletsParameterWarning()
        {
            // Wizard messages are returned as they stand, without the common conflict wrapper used
            // for auto-audit.
            return AuditMessagesUI.AuditWizardAALCmdletsWarning;
        }

        /// <summary>
        /// Gets the admin audit log parameters parameter warning.
        /// </summary>
        public string GetAdminAuditLogParametersParameterWarning()
        {
            return AuditMessagesUI.AuditWizardAALLogParametersWarning;
        }

        /// <summary>
        /// Gets the admin audit log log-level parameter warning.
        /// </summary>
        public string GetAdminAuditLogVerboseParameterWarning()
        {
            return AuditMessagesUI.AuditWizardAALLogLevelWarning;
        }

        /// <summary>
        /// Gets the admin audit log age limit parameter warning.
        /// </summary>
        /// <param name="ageLimit">The age limit.</param>
        public string GetAdminAuditLogAgeLimitParameterWarning(int ageLimit)
        {
            // The age limit is inserted into the message format as its first argument.
            return string.Format(AuditMessagesUI.AuditWizardAALAgeLimitWarning, ageLimit);
        }

        /// <summary>
        /// Gets the admin audit log enabled parameter warning.
        /// </summary>
        public string GetAdminAuditLogEnabledParameterWarning()
        {
            return AuditMessagesUI.AuditWizardAALLogEnabledWarning;
        }
    }
}
