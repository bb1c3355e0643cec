/*
 * Supplies the logger's fixed settings. The default level, enabled flag, backup count and
 * threshold, header options and message formatter are constants or new default objects on each
 * call. The application name and log file path are derived from the location of the main assembly,
 * which is resolved once and then cached.
 */
using Ellavan.Common.Logger.ObjectModel.HeaderFormatting;
using Ellavan.Common.Logger.ObjectModel.MessageFormatting;
using System;
using System.IO;
using System.Reflection;
using TraceLevel = Ellavan.Common.Logger.ObjectModel.TraceLevel;

internal sealed class LoggerConfiguration
{
    /// <summary>
    /// Cached by GetMainAssembly on first use; null until then.
    /// </summary>
    private Assembly m_mainAssembly;

    public string GetApplicationName()
    {
        return Path.GetFileNameWithoutExtension(GetMainAssembly().Location);
    }

    public string GetLogFilePath()
    {
        // Places the log file in the same directory as the main assembly.
        return Path.Combine(Path.GetDirectoryName(GetMainAssembly().Location), GetLogFileName());
    }

    public string GetLogFileName()
    {
        return "lgc";
    }

    public TraceLevel GetDefaultLevel()
    {
        return TraceLevel.Info;
    }

    public Boolean IsEnabledByDefault()
    {
        return true;
    }

    public Int32 GetMaxBackups()
    {
        return 2;
    }

    public Int32 GetBackupThreshold()
    {
        return 100;
    }

    public HeaderOptions GetHeaderOptions()
    {
        return new HeaderOptions(HeaderConditions.Open | HeaderConditions.CreateObject, new DefaultHeaderMessageProvider());
    }

    public IMessageFormatter GetMessageFormatter()
    {
        return new DefaultMessageFormatter();
    }

    #region Private Methods

    /// <summary>
    /// Helper method which allows to retrieve main entry assembly even if this assenbly
    /// is used from other managed assembly with private bin path
    /// </summary>
    /// <returns>
    /// Main entry point assembly
    /// </returns>
    private Assembly GetMainAssembly()
    {
        // Tries the entry assembly first, then the calling and executing assemblies. The first
        // non-null one is kept, so later calls skip the lookup; GetEntryAssembly returns null when
        // the process was not started from a managed executable.
        if (m_mainAssembly == null)
        {
            m_mainAssembly = Assembly.GetEntryAssembly();
            if (m_mainAssembly == null)
            {
                m_mainAssembly = Assembly.GetCallingAssembly();
                if (m_mainAssembly == null)
                {
                    m_mainAssembly = Assembly.GetExecutingAssembly();
                }
            }
        }
        return m_mainAssembly;
    }

    #endregion
}
