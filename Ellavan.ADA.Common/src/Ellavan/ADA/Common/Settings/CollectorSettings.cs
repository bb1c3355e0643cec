/*
 * Holds the collector's progress state: lists of already saved event files per server, and
 * timestamps for the last full data collection, snapshot, session and processed native dump. The
 * AAL and Adevt lists are fixed instances that callers fill in place, while the Exchange list can
 * be replaced. CreateDefaultCollectorSettings supplies the starting values.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.Common.EventFileEngine;

namespace Ellavan.ADA.Common.Settings
{
    public class CollectorSettings
    {
        private readonly List<EllaVanFileByServer> lastSavedAALFilesList = new List<EllaVanFileByServer>();
        private readonly List<EllaVanFileByServer> lastSavedAdevtFilesList = new List<EllaVanFileByServer>();
        private List<EllaVanFileByServer> lastSavedExchangeAALFilesList = new List<EllaVanFileByServer>();
        private DateTime lastFullDataCollectionStartTime;
        private DateTime timeOfSnapshot;
        private DateTime session;
        private DateTime lastProcessedNativeDump;

        public List<EllaVanFileByServer> LastSavedAdevtFiles => lastSavedAdevtFilesList;

        public List<EllaVanFileByServer> LastSavedAALFiles => lastSavedAALFilesList;

        public List<EllaVanFileByServer> LastSavedExchangeAALFiles
        {
            get => lastSavedExchangeAALFilesList;
            set => lastSavedExchangeAALFilesList = value;
        }

        public DateTime LastFullDataCollectionTime
        {
            get => lastFullDataCollectionStartTime;
            set => lastFullDataCollectionStartTime = value;
        }

        public DateTime TimeOfSnapshot
        {
            get => timeOfSnapshot;
            set => timeOfSnapshot = value;
        }

        public DateTime Session
        {
            get => session;
            set => session = value;
        }

        public DateTime LastProcessedNativeDump
        {
            get => lastProcessedNativeDump;
            set => lastProcessedNativeDump = value;
        }

        /// <summary>
        /// Starts full collection and native-dump processing 72 hours back from now in UTC, so a
        /// call at noon UTC gives noon three days earlier. TimeOfSnapshot is set to
        /// DateTime.MinValue, and Session is left at its default, which is also DateTime.MinValue.
        /// </summary>
        public static CollectorSettings CreateDefaultCollectorSettings()
        {
            var minDateTime = DateTime.UtcNow.AddHours(-72);
            return new CollectorSettings
            {
                LastFullDataCollectionTime = minDateTime,
                LastProcessedNativeDump = minDateTime,
                TimeOfSnapshot = DateTime.MinValue
            };
        }
    }
}
