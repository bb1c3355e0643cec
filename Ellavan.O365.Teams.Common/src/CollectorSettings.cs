/*
 * Holds the collector's tunable settings as one process-wide instance and loads them from
 * collector_settings.xml in a given folder. Current and Original start as a single default
 * instance. A successful Load replaces Current with the deserialized file, while Original keeps
 * the defaults. When the file is missing or cannot be read, Load writes Original out as a new
 * settings file and deletes that file again if the write fails. Interval settings are stored in
 * the XML as whole minutes or seconds through hidden int properties, which convert to and from the
 * TimeSpan values callers use.
 */
using Ellavan.O365.Teams.Common.Logging;
using Ellavan.O365.Teams.Common.Utils;
using System;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;

namespace Ellavan.O365.Teams.Common
{
    public class CollectorSettings
    {
        /// <summary>
        /// Only a successful read in Load replaces this. Until then it is the same object as
        /// Original, so changing its sections also changes the defaults that Load would write.
        /// </summary>
        public static CollectorSettings Current { get; private set; }

        /// <summary>
        /// Never reassigned after the static constructor, so it is always what Load serializes as
        /// the default file.
        /// </summary>
        public static CollectorSettings Original { get; private set; }

        static CollectorSettings()
        {
            Current = Original = new CollectorSettings();
        }

        private CollectorSettings()
        {
        }
    
        /// <summary>
        /// A readable file wins and returns early. A read or parse failure is only logged and falls
        /// through to the save path, so an invalid file gets overwritten with defaults and Current
        /// keeps its earlier value.
        /// </summary>
        public static void Load(string collectorFolder)
        {
            string settingsFilename = Path.Combine(collectorFolder, "collector_settings.xml");
            if (File.Exists(settingsFilename))
            {
                try
                {
                    Logger.Info("Reading collector settings from: " + settingsFilename);
                    using (TextReader reader = new StreamReader(settingsFilename))
                    {
                        Current = new System.Xml.Serialization.XmlSerializer(typeof(CollectorSettings)).Deserialize(reader) as CollectorSettings;
                    }
                    return;
                }
                catch (Exception e)
                {
                    Logger.Warning(string.Format("Could not read collector settings file. It is possibly invalid. Exception details: {0}", e));
                }
            }

            try
            {
                // Creates the folder first, so the StreamWriter can open the file even when the
                // folder does not exist yet.
                FileUtil.EnsureFolder(collectorFolder, false);
                using (TextWriter writer = new StreamWriter(settingsFilename))
                {
                    new System.Xml.Serialization.XmlSerializer(typeof(CollectorSettings)).Serialize(writer, Original);
                    Logger.Info("Saved default collector settings to: " + settingsFilename);
                }
            }
            catch (Exception e)
            {
                Logger.Warning(string.Format("Could not save collector settings file to '{0}'. Exception details: {1}", settingsFilename, e));
                // Deletes what the failed write may have left, so a partial file is not read on
                // the next Load.
                FileUtil.SafeDeleteFile(settingsFilename);
            }
        }
        
        public ChangesSection ChangesCollectSettings { get; set; } = new ChangesSection();
        public StateInTimeSection StateInTimeCollectSettings { get; set; } = new StateInTimeSection();
        
        /// <summary>
        /// Each TimeSpan here and in StateInTimeSection is hidden from XmlSerializer. Its value
        /// travels through a Browsable(false) int property whose element name states the unit,
        /// minutes or seconds.
        /// </summary>
        public class ChangesSection
        {
            public bool DumpAzureADActivityRecords { get; set; }
            public bool DumpSPOActivityRecords { get; set; }
            public bool DumpActivityRecords { get; set; }
            public bool DumpSummaryRecords { get; set; }
            public bool NoInitialCollectIfNoCookieFound { get; set; }
            /// <summary>
            /// The other switches in this section default to false; this one defaults to true when
            /// its element is absent from the file.
            /// </summary>
            public bool CompletionCodeFromSPOStatusNode { get; set; } = true;

            public int AzureADServiceBatchSize { get; set; } = 1000;

            /// <summary>
            /// XmlSerializer reads and writes this value only through SessionRetentionCountValue,
            /// under the element name SessionRetentionCount.
            /// </summary>
            [XmlIgnore]
            public int SessionRetentionCount { get; private set; } = 2;
            private void SetSessionRetentionCount(int value) => SessionRetentionCount = value;
            [XmlElement(ElementName = "SessionRetentionCount")]
            [Browsable(false)]
            public int SessionRetentionCountValue { get => SessionRetentionCount; set => SetSessionRetentionCount(value == 0 ? SessionRetentionCount : value); }

            [XmlIgnore]
            public TimeSpan SPOStatusWaitInterval { get; private set; } = TimeSpan.FromMinutes(15);
            private void SetSPOStatusWaitInterval(TimeSpan value) => SPOStatusWaitInterval = value;
            [XmlElement(ElementName = "SPOStatusWaitIntervalMinutes")]
            [Browsable(false)]
            public int SPOStatusWaitIntervalValue { get => (int)SPOStatusWaitInterval.TotalMinutes; set => SetSPOStatusWaitInterval(TimeSpan.FromMinutes(value)); }
        }

        public class StateInTimeSection
        {
            public bool DumpAzureADSitObjects { get; set; } = false;
            public int AzureADServiceBatchSize { get; set; } = 1000;

            [XmlIgnore]
            public int SessionRetentionCount { get; private set; } = 2;
            private void SetSessionRetentionCount(int value) => SessionRetentionCount = value;
            [XmlElement(ElementName = "SessionRetentionCount")]
            [Browsable(false)]
            public int SessionRetentionCountValue { get => SessionRetentionCount; set => SetSessionRetentionCount(value == 0 ? SessionRetentionCount : value); }

            [XmlIgnore]
            public TimeSpan AzureADServiceWaitIntervalScheduledRun { get; private set; } = TimeSpan.Parse("00:05:00");
            private void SetAzureADServiceWaitIntervalScheduledRun(TimeSpan value) => AzureADServiceWaitIntervalScheduledRun = value;
            [XmlElement(ElementName = "AzureADServiceWaitIntervalMinutesScheduledRun")]
            [Browsable(false)]
            public int AzureADServiceWaitIntervalScheduledRunValue { get => (int)AzureADServiceWaitIntervalScheduledRun.TotalMinutes; set => SetAzureADServiceWaitIntervalScheduledRun(TimeSpan.FromMinutes(value)); }

            [XmlIgnore]
            public TimeSpan AzureADServiceWaitIntervalScopeChangedRun { get; private set; } = TimeSpan.Parse("00:05:00");
            private void SetAzureADServiceWaitIntervalScopeChangedRun(TimeSpan value) => AzureADServiceWaitIntervalScopeChangedRun = value;
            [XmlElement(ElementName = "AzureADServiceWaitIntervalMinutesScopeChangedRun")]
            [Browsable(false)]
            public int AzureADServiceWaitIntervalScopeChangedRunValue { get => (int)AzureADServiceWaitIntervalScopeChangedRun.TotalMinutes; set => SetAzureADServiceWaitIntervalScopeChangedRun(TimeSpan.FromMinutes(value)); }

            [XmlIgnore]
            public TimeSpan AzureADServicePollInterval { get; private set; } = TimeSpan.Parse("00:01:00");
            private void SetAzureADServicePollInterval(TimeSpan value) => AzureADServicePollInterval = value;
            [XmlElement(ElementName = "AzureADServicePollIntervalSeconds")]
            [Browsable(false)]
            public int AzureADServicePollIntervalValue { get => (int)AzureADServicePollInterval.TotalSeconds; set => SetAzureADServicePollInterval(TimeSpan.FromSeconds(value)); }

            [XmlIgnore]
            public TimeSpan AzureADSnapshotAcceptableAge { get; private set; } = TimeSpan.Parse("1.00:00:00");
            private void SetAzureADSnapshotAcceptableAge(TimeSpan value) => AzureADSnapshotAcceptableAge = value;
            [XmlElement(ElementName = "AzureADSnapshotAcceptableAgeMinutes")]
            [Browsable(false)]
            public int AzureADSnapshotAcceptableAgeValue { get => (int)AzureADSnapshotAcceptableAge.TotalMinutes; set => SetAzureADSnapshotAcceptableAge(TimeSpan.FromMinutes(value)); }

            [XmlIgnore]
            public TimeSpan AzureADSitServiceSessionAcceptableAge { get; private set; } = TimeSpan.Parse("00:15:00");
            private void SetAzureADSitServiceSessionAcceptableAge(TimeSpan value) => AzureADSitServiceSessionAcceptableAge = value;
            [XmlElement(ElementName = "AzureADSitServiceSessionAcceptableAgeMinutes")]
            [Browsable(false)]
            public int AzureADSitServiceSessionAcceptableAgeValue { get => (int)AzureADSitServiceSessionAcceptableAge.TotalMinutes; set => SetAzureADSitServiceSessionAcceptableAge(TimeSpan.FromMinutes(value)); }
        
            [XmlIgnore]
            public TimeSpan SPOSitSnapshotWaitingTimeScheduledRun { get; private set; } = TimeSpan.FromMinutes(15);
            private void SetSPOSitSnapshotWaitingTimeScheduledRun(TimeSpan value) => SPOSitSnapshotWaitingTimeScheduledRun = value;
            [XmlElement(ElementName = "SPOSitSnapshotWaitingTimeMinutesScheduledRun")]
            [Browsable(false)]
            public int SPOSitSnapshotWaitingTimeScheduledRunValue { get => (int)SPOSitSnapshotWaitingTimeScheduledRun.TotalMinutes; set => SetSPOSitSnapshotWaitingTimeScheduledRun(TimeSpan.FromMinutes(value)); }

            [XmlIgnore]
            public TimeSpan SPOSitSnapshotWaitingTimeScopeChangedRun { get; private set; } = TimeSpan.FromMinutes(5);
            private void SetSPOSitSnapshotWaitingTimeScopeChangedRun(TimeSpan value) => SPOSitSnapshotWaitingTimeScopeChangedRun = value;
            [XmlElement(ElementName = "SPOSitSnapshotWaitingTimeMinutesScopeChangedRun")]
            [Browsable(false)]
            public int SPOSitSnapshotWaitingTimeScopeChangedRunValue { get => (int)SPOSitSnapshotWaitingTimeScopeChangedRun.TotalMinutes; set => SetSPOSitSnapshotWaitingTimeScopeChangedRun(TimeSpan.FromMinutes(value)); }

            [XmlIgnore]
            public TimeSpan SPOSitSnapshotWaitingSleepInterval { get; private set; } = TimeSpan.FromSeconds(30);
            private void SetSPOSitSnapshotWaitingSleepInterval(TimeSpan value) => SPOSitSnapshotWaitingSleepInterval = value;
            [XmlElement(ElementName = "SPOSitSnapshotWaitingSleepIntervalSeconds")]
            [Browsable(false)]
            public int SPOSitSnapshotWaitingSleepIntervalValue { get => (int)SPOSitSnapshotWaitingSleepInterval.TotalSeconds; set => SetSPOSitSnapshotWaitingSleepInterval(TimeSpan.FromSeconds(value)); }
        
            public int DbIdLimit { get; set; } = 1073741823;
        }
    }
}
