/*
 * Reads stored audit log collection settings through a file manager for the instance's audit log
 * folder, and writes them back through the same manager. When nothing can be loaded, new settings
 * are built from the dump written most recently. The run time is taken from that dump's end time,
 * and the identity from the first event whose run time matches it.
 */
using System;
using System.Diagnostics;

using Ellavan.ADA.Common.AAL;
using Ellavan.ADA.Common.Exchange2010.DataCollection;

/// <summary>
/// Loads and saves audit log data collection settings, initializing them from the last dump when none are stored.
/// </summary>
internal sealed class AalDataCollectionSettingsProvider
{
    private readonly string _BasePath;
    private readonly string _InstanceName;
    private AalDataCollectionSettingsFileManager _FileManager;

    public AalDataCollectionSettingsProvider(string basePath, string instanceName)
    {
        _BasePath = basePath;
        _InstanceName = instanceName;
    }

    /// <summary>
    /// The manager is created on first use and reused afterwards, so loading and saving both work
    /// on the same folder.
    /// </summary>
    private void EnsureFileManager()
    {
        if (_FileManager == null)
        {
            _FileManager = new AalDataCollectionSettingsFileManager(AALRepositoryManager.GetAALFolder(_BasePath, _InstanceName));
        }
    }

    public AalDataCollectionSettings LoadSettings()
    {
        EnsureFileManager();
        AalDataCollectionSettings settings;
        // A failed load does not throw. The settings are rebuilt from dumps but not saved here, so
        // the caller must call SaveSettings to keep them.
        if (!_FileManager.TryLoad(out settings))
        {
            settings = new AalDataCollectionSettings();
            InitializeFromLastDump(settings);
        }
        return settings;
    }

    public void SaveSettings(AalDataCollectionSettings settings)
    {
        EnsureFileManager();
        _FileManager.Save(settings);
    }

    private void InitializeFromLastDump(AalDataCollectionSettings settings)
    {
        // These defaults remain when no dump has an end time.
        settings.LastCollectedEventIdentity = string.Empty;
        settings.LastCollectedEventRunTime = DateTime.MinValue;
        AalDumpsManager dumpsManager = new AalDumpsManager(_BasePath, _InstanceName);
        var lastFile = dumpsManager.GetLastAalFileByTimeWritten();
        // A minimum end time counts as no usable dump, so the defaults are kept and nothing is
        // traced.
        if (lastFile.EndDT != DateTime.MinValue)
        {
            using (AalResultReader reader = new AalResultReader(lastFile.FullPath))
            {
                foreach (var collectedEvent in reader.ReadEvents())
                {
                    // The event's run date is parsed, converted to UTC and compared exactly. For
                    // example, a dump ending at 10:00:00 UTC takes the identity of the first event
                    // that ran at exactly 10:00:00.
                    if (Convert.ToDateTime(collectedEvent.RunDateUTC).ToUniversalTime() == lastFile.EndDT)
                    {
                        settings.LastCollectedEventIdentity = collectedEvent.Identity;
                        settings.LastCollectedEventRunTime = lastFile.EndDT;
                        break;
                    }
                }
            }
            // If no event matched, the identity stays empty but the run time still takes the
            // dump's end time.
            if (settings.LastCollectedEventRunTime == DateTime.MinValue)
            {
                settings.LastCollectedEventRunTime = lastFile.EndDT;
            }
            Trace.TraceInformation(ResourceStrings.GetString(-1403062446));
            Trace.TraceInformation(ResourceStrings.GetString(-1403062525), settings.LastCollectedEventRunTime);
            Trace.TraceInformation(ResourceStrings.GetString(-1403062484), settings.LastCollectedEventIdentity);
            Trace.TraceInformation(ResourceStrings.GetString(-1403062475), lastFile.TimeWritten);
        }
    }
}
