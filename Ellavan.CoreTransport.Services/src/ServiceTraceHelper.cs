/*
 * Starts tracing for one audited system. It resolves the system's logs path through a collector
 * paths provider and starts ReopenableTraceManager there. It then loads tracing settings through
 * TracingSettingsLoader, which calls LoadSettingsFromFile back with that path, and applies them.
 * Tracing is started before the settings are loaded and applied.
 */
namespace Ellavan.CoreTransport.Services
{
    using System;
    using System.Diagnostics;
    using Ellavan.Auditing.Services;
    using Ellavan.AuditCoreHelpers;
    using Ellavan.Common.Services;
    using Ellavan.Common.Services.Tracing;

    public static class ServiceTraceHelper
    {
        /// <summary>
        /// Inits tracing on service side for service.
        /// </summary>
        public static void InitTracing(Guid auditedSystem)
        {
            // The work is routed through the helper, which supplies the paths provider to the
            // private overload.
            CollectorPathsProviderHelper.ExecuteAction(x => InitTracing(x, auditedSystem));
        }

        private static void InitTracing(ICollectorPathsProvider pathsProvider, Guid auditedSystem)
        {
            var tracePath = pathsProvider.GetLogsPath(auditedSystem);

            ReopenableTraceManager.InitTracing(tracePath);

            var tracingSettingsLoader =
                new TracingSettingsLoader(tracePath, LoadSettingsFromFile);
            var tracingSettings = tracingSettingsLoader.GetSettings();

            ReopenableTraceManager.UpdateTraceParams(tracingSettings);
        }

        private static TracingSettings LoadSettingsFromFile(string logDirectory)
        {
            TracingSettings tracingSettings;

            try
            {
                if (TracingSettingsXmlFileStorage.TryLoad(logDirectory, out tracingSettings))
                {
                    return tracingSettings;
                }
            }
            catch (Exception exception)
            {
                Trace.TraceError("Failed to load Audit service tracing settings from log directory = [{0}].{1}", logDirectory, exception);
            }

            // Defaults are returned both when TryLoad reports no settings and when it throws, so
            // the loader always receives settings.
            return TracingSettingsFactory.CreateDefaultTracingSettings();
        }
    }
}
