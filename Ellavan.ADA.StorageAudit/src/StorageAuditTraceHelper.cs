/*
 * Sets up tracing for the storage audit: it gets a logs path from the AD connection id read as a
 * Guid, opens the reopenable trace there, then applies settings read from that path or defaults.
 */
namespace Ellavan.ADA.StorageAudit
{
    using System;
    using Ellavan.Auditing.Services;
    using Ellavan.AuditCoreHelpers;
    using Ellavan.Common.Services;
    using Ellavan.Common.Services.Tracing;

    public static class StorageAuditTraceHelper
    {
        public static void InitTracing()
        {
            CollectorPathsProviderHelper.ExecuteAction(collectorPathsProvider =>
            {
                var fileName = collectorPathsProvider.GetLogsPath(
                    new Guid(StateInTimeManagerSettings.ADConnectionId));

                var tracingSettingsLoader = new TracingSettingsLoader(fileName,
                    LoadTracingSettings);
                ReopenableTraceManager.InitTracing(fileName);
                // Read after tracing opens, so the trace first runs with its initial parameters
                // and is then updated with the loaded ones.
                TracingSettings tracingSettings = tracingSettingsLoader.GetSettings();
                ReopenableTraceManager.UpdateTraceParams(tracingSettings);
            });
        }

        private static TracingSettings LoadTracingSettings(string filepath)
        {
            TracingSettings tracingSettings = null;
            try
            {
                if (TracingSettingsXmlFileStorage.TryLoad(filepath, out tracingSettings))
                {
                    return tracingSettings;
                }
            }
            catch (Exception ex)
            {
                // Any exception while loading is traced, and then, like a TryLoad that returns
                // false, falls through to the default settings.
                System.Diagnostics.Trace.TraceError("Failed to load tracing settings: " + ex);
            }

            return TracingSettingsFactory.CreateDefaultTracingSettings();
        }
    }
}
