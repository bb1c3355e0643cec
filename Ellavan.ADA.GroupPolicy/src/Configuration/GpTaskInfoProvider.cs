/*
 * Copies Group Policy settings read from configuration into the legacy CTaskInfo object that those
 * settings carry. UpdateLegacyConfiguration applies the common Active Directory settings first,
 * then the Group Policy state-in-time settings.
 */
using Ellavan.ADA.Common;

namespace Ellavan.ADA.GroupPolicy.Configuration
{
    internal class GpTaskInfoProvider
    {
        internal void UpdateLegacyConfiguration(GroupPolicySettings groupPoliceSettings)
        {
            CTaskInfo taskInfo = groupPoliceSettings.TaskInfo;
            UpdateCommonLegacyConfiguration(groupPoliceSettings, taskInfo);
            TaskInfoProviderHelper.UpdateStateInTimeSettings(taskInfo.GroupPolicyConfiguration.StateInTimeSettings, groupPoliceSettings.StateInTimeSettings);
        }
        /// <summary>
        /// Writes into the given taskInfo in place; recipient lists are extended with AddRange
        /// rather than replaced, so a second call on the same task info appends the recipients
        /// again.
        /// </summary>
        public static void UpdateCommonLegacyConfiguration(ActiveDirectoryCommonSettings settings, CTaskInfo taskInfo)
        {
            TaskInfoProviderHelper.UpdateMain(taskInfo, settings.ScopeSettings);
            TaskInfoProviderHelper.UpdateEmail(taskInfo, settings.CommonSettings.EmailNotifications);
            TaskInfoProviderHelper.UpdateAuditArchive(taskInfo, settings.CommonSettings.AuditArchive);
            TaskInfoProviderHelper.UpdateAuditedSystem(taskInfo, settings.AuditSystemCommonSettings);

            taskInfo.GroupPolicyAuditing = settings.AuditSystemCommonSettings.Enabled;
            taskInfo.GPAutoAuditEnabled = settings.AuditSystemCommonSettings.AutoAudit;

            // The summary report recipients go to two places: converted to an address array for
            // lstPolicyAdminAddrs, and added unchanged to the configuration's
            // ChangeSummaryRecipients.
            taskInfo.lstPolicyAdminAddrs.AddRange(Common.Utils.MailHelper.MailAddressesToArray(settings.AuditSystemCommonSettings.SummaryReportRecipients));

            taskInfo.GroupPolicyConfiguration.ChangeSummaryRecipients.AddRange(settings.AuditSystemCommonSettings.SummaryReportRecipients);
            taskInfo.GroupPolicyConfiguration.CompressAttachments = settings.AuditSystemCommonSettings.CompressAttachments;
            taskInfo.GroupPolicyConfiguration.AttachDetailsAsCSV = settings.AuditSystemCommonSettings.AttachDetailsAsCSV;

            taskInfo.ContainerId = settings.AuditSystemCommonSettings.ContainerId;
            taskInfo.ContainerName = settings.AuditSystemCommonSettings.ContainerName;

            // Both the reporting settings and the meta information take their data from
            // CommonSettings.Meta.
            TaskInfoProviderHelper.LoadReportingSettings(taskInfo.GroupPolicyConfiguration.ReportingSettings, settings.ReportingSettings, settings.CommonSettings.Meta);
            TaskInfoProviderHelper.LoadMetaInformation(taskInfo.GroupPolicyConfiguration.MetaInformation, settings.CommonSettings.Meta);
        }
    }
}
