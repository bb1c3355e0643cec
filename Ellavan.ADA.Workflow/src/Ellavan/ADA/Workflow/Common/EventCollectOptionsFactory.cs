/*
 * Maps audit-system and event-collector settings onto DcCollectOptions for the two ways event
 * collection runs. Both methods copy the same fields, taking UseAgent, CollectLogonEvents and
 * AutoAudit from the audit-system settings and the rest from the collector settings. They differ
 * only in WaitCollectEventsOnDC and CollectOnce. CollectOnce later selects which collector timeout
 * the watchdog in EventWorkflowManager waits for.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.EventCollector;
using Ellavan.ADA.Common.Settings;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.ADA.Workflow.Common
{
    public class EventCollectOptionsFactory
    {
        public static DcCollectOptions GetOptions(AuditSystemCommonSettings auditSystemSettings, EventCollectorSettings collectorSettings)
        {
            // The bare braces only group the assignments; options is declared outside them, so
            // they change nothing.
            var options = new DcCollectOptions();
            {
                options.CollectEventsOnDC = collectorSettings.CollectEventsOnDC;
                options.CollectAAL = collectorSettings.CollectAAL;
                options.CollectCurrentDomain = collectorSettings.CollectCurrentDomain;
                options.CollectRootDomain = collectorSettings.CollectRootDomain;
                options.MaxDomainControllersAsync = collectorSettings.MaxDomainControllersAsync;
                // Regular collection waits on domain controllers only when
                // WaitLogCollectionInFastCollect is set.
                options.WaitCollectEventsOnDC = collectorSettings.WaitLogCollectionInFastCollect;
                options.UseAgent = auditSystemSettings.Agents;
                // With false here, the watchdog in EventWorkflowManager uses FastCollectTimeout.
                options.CollectOnce = false;
                options.CollectLogonEvents = auditSystemSettings.Logon;
                options.AutoAudit = auditSystemSettings.AutoAudit;
                // Both delays are copied from their millisecond-named settings without conversion.
                options.CopyEventsDelay = collectorSettings.CopyEventsDelayMs;
                options.CollectEventsDelay = collectorSettings.CollectEventsDelayMs;
                options.LimitCopyFile = collectorSettings.LimitCopyFiles;
                options.SaveStatistic = collectorSettings.SaveStatistic;
                options.RestartCountLimit = collectorSettings.RestartCountLimit;
                options.ClearEventLogStrictFiltration = collectorSettings.ClearEventLogStrictFiltration;
                options.UseEtwApi = collectorSettings.UseEtwApi;
            }
            return options;
        }

        public static DcCollectOptions GetSummaryCollectorOptions(AuditSystemCommonSettings auditSystemSettings, EventCollectorSettings collectorSettings)
        {
            var options = new DcCollectOptions();
            {
                options.CollectEventsOnDC = collectorSettings.CollectEventsOnDC;
                options.CollectAAL = collectorSettings.CollectAAL;
                options.CollectCurrentDomain = collectorSettings.CollectCurrentDomain;
                options.CollectRootDomain = collectorSettings.CollectRootDomain;
                options.MaxDomainControllersAsync = collectorSettings.MaxDomainControllersAsync;
                // The summary collector always waits for domain controllers and collects once, so
                // the watchdog uses CollectTimeout.
                options.WaitCollectEventsOnDC = true;
                options.UseAgent = auditSystemSettings.Agents;
                options.CollectOnce = true;
                options.CollectLogonEvents = auditSystemSettings.Logon;
                options.AutoAudit = auditSystemSettings.AutoAudit;
                options.CopyEventsDelay = collectorSettings.CopyEventsDelayMs;
                options.CollectEventsDelay = collectorSettings.CollectEventsDelayMs;
                options.LimitCopyFile = collectorSettings.LimitCopyFiles;
                options.SaveStatistic = collectorSettings.SaveStatistic;
                options.RestartCountLimit = collectorSettings.RestartCountLimit;
                options.ClearEventLogStrictFiltration = collectorSettings.ClearEventLogStrictFiltration;
                options.UseEtwApi = collectorSettings.UseEtwApi;
            }
            return options;
        }
    }
}
