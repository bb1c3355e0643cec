/*
 * Fills the CTaskInfo held inside ActiveDirectorySettings from that object's scope, common, audit
 * system, reporting and state-in-time settings, changing it in place rather than returning a copy.
 */
using Ellavan.ADA.ActiveDirectory;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Utils;

internal sealed class TaskInfoUpdater
{
    internal void UpdateTaskInfo(ActiveDirectorySettings activeDirectorySettings)
    {
        // This is the settings' own task info object, so every assignment below is visible to
        // anything else holding these settings.
        CTaskInfo taskInfo = activeDirectorySettings.TaskInfo;
        TaskInfoProviderHelper.UpdateMain(taskInfo, activeDirectorySettings.ScopeSettings);
        TaskInfoProviderHelper.UpdateEmail(taskInfo,
                                           activeDirectorySettings.CommonSettings.EmailNotifications);
        TaskInfoProviderHelper.UpdateAuditArchive(taskInfo, activeDirectorySettings.CommonSettings.AuditArchive);
        TaskInfoProviderHelper.UpdateAuditedSystem(taskInfo, activeDirectorySettings.AuditSystemSettings);
        // Auto-audit, compression, CSV attachment, schema collection and container fields are
        // plain overwrites, so the latest call wins.
        taskInfo.ADAutoAuditEnabled = activeDirectorySettings.AuditSystemSettings.AutoAudit;
        // Recipients go to two lists: admin addresses get them converted to an array, while the
        // change summary recipients get them as given. Both calls append rather than replace
        // existing entries.
        taskInfo.lstAdminAddrs.AddRange(
            MailHelper.MailAddressesToArray(activeDirectorySettings.AuditSystemSettings.SummaryReportRecipients));
        taskInfo.ActiveDirectoryConfiguration.ChangeSummaryRecipients.AddRange(
            activeDirectorySettings.AuditSystemSettings.SummaryReportRecipients);
        taskInfo.ActiveDirectoryConfiguration.CompressAttachments =
            activeDirectorySettings.AuditSystemSettings.CompressAttachments;
        taskInfo.ActiveDirectoryConfiguration.AttachDetailsAsCSV =
            activeDirectorySettings.AuditSystemSettings.AttachDetailsAsCSV;
        taskInfo.CollectSchema = activeDirectorySettings.AuditSystemSettings.CollectSchema;
        taskInfo.ContainerId = activeDirectorySettings.AuditSystemSettings.ContainerId;
        taskInfo.ContainerName = activeDirectorySettings.AuditSystemSettings.ContainerName;

        // CommonSettings.Meta feeds both the reporting settings here and the meta information
        // loaded last.
        TaskInfoProviderHelper.LoadReportingSettings(taskInfo.ActiveDirectoryConfiguration.ReportingSettings,
                                                     activeDirectorySettings.ReportingSettings,
                                                     activeDirectorySettings.CommonSettings.Meta);
        TaskInfoProviderHelper.UpdateStateInTimeSettings(
            taskInfo.ActiveDirectoryConfiguration.StateInTimeSettings,
            activeDirectorySettings.StateInTimeSettings);
        TaskInfoProviderHelper.LoadMetaInformation(taskInfo.ActiveDirectoryConfiguration.MetaInformation,
                                                   activeDirectorySettings.CommonSettings.Meta);
    }
}
