/*
 * Maps CollectorSettings to and from TempFile, the form CollectorSettingsManager writes to disk.
 * The pair covers the four timestamps and the three saved-file lists, with
 * LastFullDataCollectionTime stored in TempFile's dtLastADCRStart.
 */
using System.Diagnostics;

namespace Ellavan.ADA.Common.Settings
{
    public class CollectorSettingsConverter
    {
        /// <summary>
        /// Without a path, the TempFile is built by its parameterless constructor. Lists are
        /// appended rather than replaced, so entries already present in the new TempFile stay ahead
        /// of the copied ones. A null list is first replaced by an empty one so AddRange has a
        /// target.
        /// </summary>
        public static TempFile ConvertCollectorSettingsToTempFile(CollectorSettings settings, string filePath = null)
        {
            var tmpfile = string.IsNullOrEmpty(filePath) ? new TempFile() : new TempFile(filePath);
            tmpfile.dtLastADCRStart = settings.LastFullDataCollectionTime;
            tmpfile.TimeOfSnapshot = settings.TimeOfSnapshot;
            tmpfile.LastProcessedNativeDump = settings.LastProcessedNativeDump;

            if (tmpfile.lastSavedAALFiles == null)
            {
                tmpfile.lastSavedAALFiles = new System.Collections.Generic.List<Ellavan.ADA.Common.EventFileEngine.EllaVanFileByServer>();
            }

            tmpfile.lastSavedAALFiles.AddRange(settings.LastSavedAALFiles);
            
            if (tmpfile.lastSavedAdevtFiles == null)
            {
                tmpfile.lastSavedAdevtFiles = new System.Collections.Generic.List<Ellavan.ADA.Common.EventFileEngine.EllaVanFileByServer>();
            }

            tmpfile.lastSavedAdevtFiles.AddRange(settings.LastSavedAdevtFiles);

            if (tmpfile.lastSavedExchangeAALFiles == null)
            {
                tmpfile.lastSavedExchangeAALFiles = new System.Collections.Generic.List<Ellavan.ADA.Common.EventFileEngine.EllaVanFileByServer>();
            }

            tmpfile.lastSavedExchangeAALFiles.AddRange(settings.LastSavedExchangeAALFiles);
            tmpfile.Session = settings.Session;
            return tmpfile;
        }

        /// <summary>
        /// Returns a fresh CollectorSettings on each call. The AAL and Adevt lists of the TempFile
        /// must not be null, since List.AddRange throws on null. Only the Exchange list may be
        /// missing, in which case the result keeps its own empty list.
        /// </summary>
        public static CollectorSettings ConvertTempFileToCollectorSettings(TempFile tmpfile)
        {
            Trace.TraceInformation("Converting TempFile to CollectorSettings");

            var settings = new CollectorSettings();
            settings.LastSavedAALFiles.AddRange(tmpfile.lastSavedAALFiles);
            settings.LastSavedAdevtFiles.AddRange(tmpfile.lastSavedAdevtFiles);

            if (tmpfile.lastSavedExchangeAALFiles != null)
            {
                settings.LastSavedExchangeAALFiles.AddRange(tmpfile.lastSavedExchangeAALFiles);
            }

            settings.LastFullDataCollectionTime = tmpfile.dtLastADCRStart;
            Trace.TraceInformation($"Got LastFullDataCollectionTime = {settings.LastFullDataCollectionTime}");
            settings.TimeOfSnapshot = tmpfile.TimeOfSnapshot;
            Trace.TraceInformation($"Got TimeOfSnapshot = {settings.TimeOfSnapshot}");
            settings.LastProcessedNativeDump = tmpfile.LastProcessedNativeDump;
            Trace.TraceInformation($"Got LastProcessedNativeDump = {settings.LastProcessedNativeDump}");
            settings.Session = tmpfile.Session;
            Trace.TraceInformation($"Got LastCollectorSession = {settings.Session}");
            return settings;
        }
    }
}
