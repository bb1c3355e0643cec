/*
 * Copies Exchange task settings into settings.TaskInfo and returns nothing. The shared helper
 * handles the main, email, archive and audited-system parts. After that come the Exchange-specific
 * flags, recipients, attachment options, container fields, reporting settings and meta
 * information.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Utils;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.ADA.Exchange
{
    internal sealed class ExchangeSettingsMapper
    {
        internal void ApplySettings(ExchangeSettings settings)
        {
            CTaskInfo _taskInfo = settings.TaskInfo;

            ScopeCommonSettings scopeCommonSettings = settings.ScopeSettings;
            EmailNotificationsSettings emailNotificationsSettings = settings.CommonSettings.EmailNotifications;
            AuditArchiveSettings AAArchive = settings.CommonSettings.AuditArchive;

            //update main 
            TaskInfoProviderHelper.UpdateMain(_taskInfo, scopeCommonSettings);

            //update email settings
            TaskInfoProviderHelper.UpdateEmail(_taskInfo, emailNotificationsSettings);

            //updates report archive
            TaskInfoProviderHelper.UpdateAuditArchive(_taskInfo, AAArchive);

            //update audited system
            TaskInfoProviderHelper.UpdateAuditedSystem(_taskInfo, settings.AuditSystemSettings);
            // These assignments run after UpdateAuditedSystem, so they override anything it wrote
            // to the same fields.
            _taskInfo.ExchangeAuditing = settings.AuditSystemSettings.Enabled;
            _taskInfo.EXCAutoAuditEnabled = settings.AuditSystemSettings.AutoAudit;
            // Recipients are appended, not replaced, so applying settings twice to the same task
            // info duplicates them. The same recipient list feeds both lstExchangeAdminAddrs and
            // ChangeSummaryRecipients.
            _taskInfo.lstExchangeAdminAddrs.AddRange(MailHelper.MailAddressesToArray(settings.AuditSystemSettings.SummaryReportRecipients));
            _taskInfo.ExchangeConfiguration.ChangeSummaryRecipients.AddRange(settings.AuditSystemSettings.SummaryReportRecipients);

            _taskInfo.ExchangeConfiguration.CompressAttachments = settings.AuditSystemSettings.CompressAttachments;
            _taskInfo.ExchangeConfiguration.AttachDetailsAsCSV = settings.AuditSystemSettings.AttachDetailsAsCSV;

            _taskInfo.ContainerId = settings.AuditSystemSettings.ContainerId;
            _taskInfo.ContainerName = settings.AuditSystemSettings.ContainerName;

            // Reporting settings and meta information load last, and both draw on
            // CommonSettings.Meta.
            TaskInfoProviderHelper.LoadReportingSettings(_taskInfo.ExchangeConfiguration.ReportingSettings, settings.ReportingSettings, settings.CommonSettings.Meta);
            TaskInfoProviderHelper.LoadMetaInformation(_taskInfo.ExchangeConfiguration.MetaInformation, settings.CommonSettings.Meta);
        }
    }
}
