/*
 * A serializable state record holding the last file names, snapshot and session times, a list of
 * timed errors, and the last saved event files per server. The two constructors differ only in
 * Location, which is either empty or the given save path. Both start the error list empty and
 * LastProcessedNativeDump at DateTime.MinValue. Members they leave alone keep their defaults:
 * sLastReportDumpFileName is null, bCreateByLicense is false, and the other dates are
 * DateTime.MinValue.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.Common.EventFileEngine;

namespace Ellavan.ADA.Common.Settings
{
    [Serializable]
    public class TempFile
    {
        /// <summary>
        /// Both constructors start this as an empty string rather than null.
        /// </summary>
        public string sLastFileName;

        private DateTime timeOfSnapshot;
        private string location;
        private DateTime session;
        public DateTime dtLastADCRStart;
        private DateTime fullDataCollectionTimeLicenseExpired;
        private DateTime lastProcessedNativeDump;

        public string sLastReportDumpFileName;

        public List<EllaVanErrorRealTime> lEllaVanErrorList;
        public bool bCreateByLicense;

        /// <summary>
        /// These lists are set up here rather than in the constructors, so every new instance
        /// starts with three empty lists.
        /// </summary>
        public List<EllaVanFileByServer> lastSavedAdevtFiles = new List<EllaVanFileByServer>() { };
        public List<EllaVanFileByServer> lastSavedAALFiles = new List<EllaVanFileByServer>() { };
        public List<EllaVanFileByServer> lastSavedExchangeAALFiles = new List<EllaVanFileByServer>() { };

        public TempFile()
        {
            this.sLastFileName = string.Empty;
            this.Location = string.Empty;
            this.lEllaVanErrorList = new List<EllaVanErrorRealTime>();
            dtLastADCRStart = DateTime.MinValue;
            this.LastProcessedNativeDump = DateTime.MinValue;
        }

        public TempFile(string _sSavePath)
        {
            // The path is stored exactly as given, with no check for null or emptiness.
            this.Location = _sSavePath;
            this.sLastFileName = string.Empty;
            this.lEllaVanErrorList = new List<EllaVanErrorRealTime>();
            dtLastADCRStart = DateTime.MinValue;
            LastProcessedNativeDump = DateTime.MinValue;
        }

        public DateTime TimeOfSnapshot
        {
            get
            {
                return timeOfSnapshot;
            }
            set
            {
                timeOfSnapshot = value;
            }
        }

        public string Location
        {
            get
            {
                return location;
            }
            set
            {
                location = value;
            }
        }

        public DateTime Session
        {
            get
            {
                return session;
            }
            set
            {
                session = value;
            }
        }

        public DateTime FullDataCollectionTimeLicenseExpired
        {
            get
            {
                return fullDataCollectionTimeLicenseExpired;
            }
            set
            {
                fullDataCollectionTimeLicenseExpired = value;
            }
        }

        public DateTime LastProcessedNativeDump
        {
            get { return lastProcessedNativeDump; }
            set { lastProcessedNativeDump = value; }
        }
    }
}
