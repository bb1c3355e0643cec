/*
 * Sets up tracing for the uploader. It asks the collector paths provider for the logs folder of
 * the uploader service's Guid, starts reopenable tracing there, and then applies tracing settings
 * loaded from that folder.
 */
using System;
using System.Diagnostics;

using Ellavan.AuditCoreHelpers;
using Ellavan.Auditing.Services;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Tracing;

namespace Ellavan.ADA.AicUploader
{
    public static class AicUploaderTraceHelper
    {
        public static void InitTracing()
        {
            CollectorPathsProviderHelper.ExecuteAction(InitTracing);
        }

        private static void InitTracing(ICollectorPathsProvider pathProvider)
        {
            string logsFolder = pathProvider.GetLogsPath(
                new Guid(Constants.CorrectiveIntegrationUploaderServiceName));

            string logFile = logsFolder;

            // Tracing starts first, so the settings load below can already trace its own failure.
            ReopenableTraceManager.InitTracing(logFile);

            var loader = new TracingSettingsLoader(logsFolder, LoadFromFile);

            TracingSettings settings = loader.GetSettings();

            ReopenableTraceManager.UpdateTraceParams(settings);
        }

        /// <summary>
        /// Never throws: a missing or unreadable file, or an exception, yields default tracing
        /// settings, and the exception is traced.
        /// </summary>
        private static TracingSettings LoadFromFile(string path)
        {
            try
            {
                if (TracingSettingsXmlFileStorage.TryLoad(path, out var result))
                {
                    return result;
                }
            }
            catch (Exception e)
            {
                Trace.TraceError("Failed to load tracing settings: " + e);
            }

            return TracingSettingsFactory.CreateDefaultTracingSettings();
        }
    }
}
