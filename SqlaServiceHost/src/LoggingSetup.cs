/*
 * Sets up logging in three independent steps. First it registers a directory listener, named after
 * the running assembly, at the configured log path. Then it reads the host configuration section
 * and traces a report of it. Finally it applies that section's logger settings. LoadConfiguration
 * returns null when reading the section throws, and ApplyLoggerConfiguration returns at once on
 * null, so the two can be chained without a check.
 */
using Ellavan.Common.Logger.Client;
using Ellavan.SQLA.Common.Helpers;
using System;
using System.Configuration;
using System.Diagnostics;
using System.Reflection;
using Ellavan.Common.Logger.ObjectModel;
using SqlaServiceHost.Configuration;
using TraceLevel = Ellavan.Common.Logger.ObjectModel.TraceLevel;

internal static class LoggingSetup
{
    /// <summary>
    /// Falls back to an empty listener name when the assembly name is null.
    /// </summary>
    private static readonly string AssemblyName = Assembly.GetExecutingAssembly().GetName().Name ?? string.Empty;

    public static void ConfigureLogging()
    {
        Logger.AddDirectoryListener(new DirectoryListenerInfo
        {
            Name = AssemblyName,
            Path = ConfigurationHelper.GetLogPath()
        });
    }

    public static ConfigSectionHandler LoadConfiguration()
    {
        ConfigSectionHandler configSectionHandler = null;
        try
        {
            // A missing section yields null without a warning, and BuildReport tolerates that. A
            // read or cast failure lands in the catch below and also leaves the result null.
            ConfigSectionHandler cfgHolder = (ConfigSectionHandler)ConfigurationManager.GetSection("sqlaConfigurationGroup/hostSection");
            configSectionHandler = cfgHolder;
            string outputInformation = ConfigSectionHandler.BuildReport(cfgHolder);

            Trace.TraceInformation(outputInformation);
        }
        catch (Exception exc)
        {
            Trace.TraceWarning($"Attempt to get config section was failed, exception is:{exc}");
        }

        return configSectionHandler;
    }

    public static void ApplyLoggerConfiguration(LoggerConfigElement configuration)
    {
        if (null == configuration)
        {
            return;
        }

        var loggerConfiguration = configuration;

        // File count and size are applied before the level, so they take effect even when the
        // level text fails to parse.
        Logger.UpdateDirectoryListener(loggerConfiguration.FilesCount, loggerConfiguration.LogSize);

        try
        {
            // Enum.Parse throws on an unknown name. The exception is swallowed, so Logger.Update
            // is skipped and the level is not changed by this call.
            var defaultTraceLevel = (TraceLevel)Enum.Parse(typeof(TraceLevel), loggerConfiguration.Level);
            Logger.Update(defaultTraceLevel);
        }
        catch (Exception)
        {
            // ignored
        }

        // A missing or empty collection ends the method after the default level has been applied.
        if ((null == loggerConfiguration.LogFiles) || (0 >= loggerConfiguration.LogFiles.Count))
        {
            return;
        }

        foreach (LogFileElement logFile in loggerConfiguration.LogFiles)
        {
            string definedTraceSource = logFile.Name;
            var definedTraceLevel = TraceLevel.Info;
            try
            {
                // Each listed source is registered under its name at the parsed level. A failure
                // skips only that source, and the loop continues with the next one.
                definedTraceLevel = (TraceLevel)Enum.Parse(typeof(TraceLevel), loggerConfiguration.Level);
                Logger.AddOrUpdateSource(new TraceSourceId(definedTraceSource), definedTraceLevel);
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }
}
