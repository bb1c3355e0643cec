/*
 * Records, in one scope's Exchange data-collection settings, how far AAL processing has got. The
 * public entry point first lists the AAL files in the scope's AAL folder and reads the largest
 * TimeWritten saved in the collector settings. With a saved time, it stores the first event of the
 * AAL file whose parsed time equals it, or else only the time. Without a saved time, it stores the
 * first event found in the listed files, trying them in list order. Every save loads the Exchange
 * settings manager, changes AdminAuditLogSettings and saves it again, so settings it does not
 * touch are kept.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ellavan.ADA.Common.AAL;
using Ellavan.ADA.Common.Exchange2010;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Exchange;
using Ellavan.ADA.Common.Repository;
using Ellavan.Auditing.Properties;
using Ellavan.Auditing.Sql;
using Ellavan.Auditing.Upgrade;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services.Time;

namespace Ellavan.ADA.Workflow.Upgrade
{
    public class ShortTermAalSettingsUpdater
    {
        readonly ScopeCommonSettings _scopeSettings;
        readonly AuditArchiveSettings _archiveSettings;

        public ShortTermAalSettingsUpdater(
            ScopeCommonSettings scopeSettings, AuditArchiveSettings archiveSettings)
        {
            _scopeSettings = scopeSettings;
            _archiveSettings = archiveSettings;
        }

        /// <summary>
        /// Builds the AAL folder from the scope name and the short-term archive path, then gathers
        /// files matching the SACL mask followed by files matching the DACL mask. Returns an empty
        /// list, never null, when the folder is missing or nothing matches. Callers do not check
        /// for the missing folder themselves, so they must handle the empty case.
        /// </summary>
        IList<string> GetAalFiles()
        {
            var aalPathObtainer = new AalPathObtainer();
            string staPath = RepositoryHelper.ConstructStaPath(_archiveSettings);
            var aalPath = aalPathObtainer.GetAalPath(_scopeSettings.Name, staPath);
            var aalFiles = new List<string>();

            if (!Directory.Exists(aalPath))
            {
                Trace.TraceInformation(Resources.Aal_Upgrade_Directory + aalPath + Resources.Aal_Upgrade_Doesnt_Exist);
                return aalFiles;
            }

            aalFiles.AddRange(Directory.GetFiles(aalPath, Resources.Aal_Upgrade_File_Mask_SACL));
            aalFiles.AddRange(Directory.GetFiles(aalPath, Resources.Aal_Upgrade_File_Mask_DACL));
            if (aalFiles.Count == 0)
            {
                Trace.TraceInformation(Resources.Aal_Upgrade_Directory + aalPath + Resources.Aal_Upgrade_Directory_no_Aal_Files_and_file_not_Found);
                return aalFiles;
            }

            // Sorting by AalFileNameComparer and then reversing leaves the files in the opposite
            // of the comparer's order. The later loops take the first match, so this order decides
            // which file wins.
            aalFiles.Sort(new AalFileNameComparer());
            aalFiles.Reverse();
            return aalFiles;
        }

        public void UpadteLastProcessedExchangeAal()
        {
            IList<string> aalFiles = GetAalFiles();
            DateTime lastTimeWritten;
            // The saved time comes from the collector settings in the scope's real-time folder,
            // not from any AAL file.
            if (TryReadLastTimeWrittenFromTempfile(out lastTimeWritten))
            {
                Trace.TraceInformation(Resources.Last_Exchange_Aal_File_Was_Processed, lastTimeWritten.DateTimeToUtcFullUnderscoreString());

                // With a known time but no AAL files to read an event from, only TimeWritten is
                // stored.
                if (aalFiles.Count == 0)
                {
                    Trace.TraceInformation(Resources.Aal_Upgrade_Directory_no_Aal_Files_and_file_not_Found + string.Format(Resources.Change_Exchange_Settings, lastTimeWritten, ExchangeDataCollectionSettingsHelper.ExchangeSettingsFileName));
                    SaveLastTimeWrittenToSettings(lastTimeWritten);
                    return;
                }

                string nameOfAalFileWithConcreteTimeWritten = null;
                // The match is exact DateTime equality between the time parsed from the file name
                // and the saved time. A file whose name gives a time one tick away is not picked,
                // and the code then falls through to saving the bare time.
                foreach (var aalFileName in aalFiles)
                {
                    if (FileNameParser.GetTimeWrittenOfAALFile(aalFileName) == lastTimeWritten)
                    {
                        nameOfAalFileWithConcreteTimeWritten = aalFileName;
                        break;
                    }
                }

                if (!string.IsNullOrEmpty(nameOfAalFileWithConcreteTimeWritten))
                {
                    Trace.TraceInformation(Resources.Retriving_Aal_Event_From_Last_Processed_AAL_File_Orcurrence, nameOfAalFileWithConcreteTimeWritten, lastTimeWritten.DateTimeToUtcFullUnderscoreString());
                    // Only the first event the reader yields from that one file is used.
                    var lastEvent = GetLastEvent(nameOfAalFileWithConcreteTimeWritten);
                    if (lastEvent != null)
                    {
                        Trace.TraceInformation(Resources.Setting_AalEvent_From +  nameOfAalFileWithConcreteTimeWritten +Resources.As_Last_Exchange_Processed_AalEvent);
                        SaveEventToSettings(lastEvent);
                        return;
                    }
                    else
                    {
                        Trace.TraceInformation(Resources.Can + nameOfAalFileWithConcreteTimeWritten + Resources.Event_Not_Found);
                    }
                }
                else
                {
                    Trace.TraceInformation(Resources.AAL_File_With_Last_Processed_TimeWritten_Not_Found, lastTimeWritten.DateTimeToUtcFullUnderscoreString());
                }

                // Reached when no file name matched the saved time or the matched file yielded no
                // event. Only TimeWritten changes, and EventDate and Identity keep their earlier
                // values.
                Trace.TraceInformation(Resources.Setting_Last_TimeWritten_From_TempFile_As_Last_Exchange_Processed_AAlFile,lastTimeWritten.DateTimeToUtcFullUnderscoreString(), ExchangeDataCollectionSettingsHelper.ExchangeSettingsFileName);
                SaveLastTimeWrittenToSettings(lastTimeWritten);
            }
            else
            {
                Trace.TraceInformation(Resources.Can_Not_Read_Last_Exchange_Event);

                // With neither a saved time nor AAL files, the settings are left untouched.
                if (aalFiles.Count == 0)
                {
                    Trace.TraceInformation(Resources.Aal_Upgrade_Directory_no_Aal_Files_and_file_not_Found);
                    Trace.TraceInformation(Resources.Aal_Upgrade_Directory_no_Aal_Files_exchange_Aal_timestamp_not_udated + ExchangeDataCollectionSettingsHelper.ExchangeSettingsFileName + Resources.Aal_Upgrade_Directory_no_Aal_Files_exchange_Aal_timestamp_not_udated_dot_sign_end);
                    return;
                }

                // Tries each file in the sorted order and stops at the first one that yields any
                // event.
                var lastEvent = GetLastEvent(aalFiles);
                if (lastEvent != null)
                {
                    Trace.TraceInformation(Resources.Setting_Last_Event_From_Last_Aal_File);
                    SaveEventToSettings(lastEvent);
                }
                else
                {
                    Trace.TraceInformation(Resources.Last_Event_in_Last_Aal_File_Not_Found);
                    Trace.TraceInformation(Resources.Aal_Upgrade_Directory_no_Aal_Files_exchange_Aal_timestamp_not_udated + ExchangeDataCollectionSettingsHelper.ExchangeSettingsFileName + Resources.Aal_Upgrade_Directory_no_Aal_Files_exchange_Aal_timestamp_not_udated_dot_sign_end);
                }
            }
        }

        /// <summary>
        /// Scans every server entry and every file under it, keeping the greatest TimeWritten. For
        /// example, files at 10:00 on one server and 12:00 on another give 12:00 and true. The
        /// result starts at DateTime.MinValue, so an empty list, or files whose times are all
        /// MinValue, give false with MinValue.
        /// </summary>
        public bool TryReadLastTimeWrittenFromTempfile(out DateTime lastTimeWritten)
        {
            var readSuccessfully = false;
            lastTimeWritten = DateTime.MinValue;

            var settingsDirectory = RepositoryFactory.CreateStaRepository(_archiveSettings, _scopeSettings.Name, _scopeSettings.Id).RealTimeDirectory;
            var manager = new CollectorSettingsManager(settingsDirectory);
            var collectorSettings = manager.LoadCollectorSettings();
            foreach (var ellaVanFileByServer in collectorSettings.LastSavedExchangeAALFiles)
            {
                foreach (var ellaVanEventFile in ellaVanFileByServer.files)
                {
                    if (ellaVanEventFile.TimeWritten > lastTimeWritten)
                    {
                        lastTimeWritten = ellaVanEventFile.TimeWritten;
                        readSuccessfully = true;
                    }
                }

            }

            return readSuccessfully;
        }

        /// <summary>
        /// Overwrites three fields from the event: TimeWritten, EventDate taken from RunDate, and
        /// Identity. Load must run before the changes, or Save would write settings without their
        /// stored values.
        /// </summary>
        void SaveEventToSettings(AALResult._Event lastAdminAuditLogEvent)
        {
            var exchangeSettingsHelper = new ExchangeDataCollectionSettingsHelper();
            var exchangeSettingsManager = exchangeSettingsHelper.CreateSettingsManager(_archiveSettings, _scopeSettings);
            exchangeSettingsManager.Load();
            Trace.TraceInformation(Resources.Set_Settings_By_Event,
                ExchangeDataCollectionSettingsHelper.ExchangeSettingsFileName,
                lastAdminAuditLogEvent.TimeWritten.DateTimeToUtcFullUnderscoreString(),
                lastAdminAuditLogEvent.RunDate.DateTimeToUtcFullUnderscoreString(),
                lastAdminAuditLogEvent.Identity
                );
            exchangeSettingsManager.Settings.AdminAuditLogSettings.TimeWritten = lastAdminAuditLogEvent.TimeWritten;
            exchangeSettingsManager.Settings.AdminAuditLogSettings.EventDate = lastAdminAuditLogEvent.RunDate;
            exchangeSettingsManager.Settings.AdminAuditLogSettings.Identity = lastAdminAuditLogEvent.Identity;
            exchangeSettingsManager.Save();
        }

        /// <summary>
        /// Same load, change and save cycle as SaveEventToSettings, but only TimeWritten is set.
        /// </summary>
        void SaveLastTimeWrittenToSettings(DateTime timeWritten)
        {
            var exchangeSettingsHelper = new ExchangeDataCollectionSettingsHelper();
            var exchangeSettingsManager = exchangeSettingsHelper.CreateSettingsManager(_archiveSettings, _scopeSettings);
            exchangeSettingsManager.Load();
            exchangeSettingsManager.Settings.AdminAuditLogSettings.TimeWritten = timeWritten;
            exchangeSettingsManager.Save();
        }

        /// <summary>
        /// Returns null when the sequence is empty or no file yields an event.
        /// </summary>
        AALResult._Event GetLastEvent(IEnumerable<string> filePathes)
        {
            foreach (var filePath in filePathes)
            {
                var lastEvent = GetLastEvent(filePath);
                if (lastEvent != null)
                {
                    return lastEvent;
                }
            }

            return null;
        }

        /// <summary>
        /// Stops after the first item of ReadEvents, so the event returned is the first one the
        /// reader produces. A file that yields nothing gives null.
        /// </summary>
        AALResult._Event GetLastEvent(string filePath)
        {
            AALResult._Event lastEvent = null;

            foreach (var eve in AALEventManager.ReadEvents(filePath))
            {
                lastEvent = eve;
                break;
            }

            return lastEvent;
        }
    }
}
