/*
 * Starts tracing through ReopenableTraceManager with a log file name and a level setting. Null
 * inputs become empty strings, and any failure is logged through Trace instead of thrown.
 */
using System;
using System.Diagnostics;
using Ellavan.Common.Services;

internal sealed class TraceInitializer
{
    public static void InitializeTracing(string logFileName, string logLevelSetting)
    {
        try
        {
            string fileName = logFileName;
            if (logFileName == null)
                fileName = string.Empty;
            var levelSetting = !string.IsNullOrEmpty(logLevelSetting) ? logLevelSetting : string.Empty;
            ReopenableTraceManager.InitTracing(fileName, levelSetting);
        }
        catch (Exception ex)
        {
            // Logs the caller's original arguments, so a null argument shows as empty text in the
            // message.
            Trace.TraceError("Failed to initialize tracing by logFileName=\"{0}\" and logLevelSetting=\"{1}\". Error occurred: {2}.", logFileName, logLevelSetting, ex.ToString());
        }
    }
}
