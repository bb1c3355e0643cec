/*
 * Holds the event collector's tunable options as serializable fields behind plain get/set
 * properties, and compares two instances by value. Each field starts from the default set in its
 * initializer, and the parameterless constructor changes none of them. That constructor goes
 * through the protected base constructor, so Major and Minor stay at -1 until they are set. The
 * properties store what they are given without checks, so zero or negative delays, timeouts and
 * limits are kept as passed.
 */
using System;

namespace Ellavan.ADA.Common.Settings
{
    [Serializable]
    public class EventCollectorSettings : VersionSettings
    {
        /// <summary>
        /// These two options have no initializer and start false; every other option below starts
        /// from an explicit default.
        /// </summary>
        private bool clearEventLogStrictFiltration;
        private bool useEtwApi;
        private bool collectEventsOnDC = true;
        /// <summary>
        /// These defaults apply only to a freshly constructed instance; values restored from
        /// storage replace them.
        /// </summary>
        private int copyEventsDelayMs = 500;
        private int collectEventsDelayMs = 20000;
        private bool waitLogCollectionInFastCollect = true;
        private bool collectRootDomain = true;
        private bool collectCurrentDomain = true;
        private bool collectAAL = true;
        private int maxDomainControllersAsync = 10;
        private int collectTimeout = 252900;
        private int fastCollectTimeout = 18000;
        private int limitCopyFiles = 10;
        private bool saveStatistic = true;
        private int restartCountLimit = 50;

        public EventCollectorSettings()
        {

        }

        public bool CollectEventsOnDC
        {
            get { return collectEventsOnDC; }
            set { collectEventsOnDC = value; }
        }

        public int CopyEventsDelayMs
        {
            get { return copyEventsDelayMs; }
            set { copyEventsDelayMs = value; }
        }

        public int CollectEventsDelayMs
        {
            get { return collectEventsDelayMs; }
            set { collectEventsDelayMs = value; }
        }

        public bool WaitLogCollectionInFastCollect
        {
            get { return waitLogCollectionInFastCollect; }
            set { waitLogCollectionInFastCollect = value; }
        }

        public bool CollectRootDomain
        {
            get { return collectRootDomain; }
            set { collectRootDomain = value; }
        }

        public bool CollectCurrentDomain
        {
            get { return collectCurrentDomain; }
            set { collectCurrentDomain = value; }
        }

        public bool CollectAAL
        {
            get { return collectAAL; }
            set { collectAAL = value; }
        }

        public int MaxDomainControllersAsync
        {
            get { return maxDomainControllersAsync; }
            set { maxDomainControllersAsync = value; }
        }

        public int CollectTimeout
        {
            get { return collectTimeout; }
            set { collectTimeout = value; }
        }

        public int FastCollectTimeout
        {
            get { return fastCollectTimeout; }
            set { fastCollectTimeout = value; }
        }

        public int LimitCopyFiles
        {
            get { return limitCopyFiles; }
            set { limitCopyFiles = value; }
        }

        public bool SaveStatistic
        {
            get { return saveStatistic; }
            set { saveStatistic = value; }
        }

        public int RestartCountLimit
        {
            get { return restartCountLimit; }
            set { restartCountLimit = value; }
        }

        public bool ClearEventLogStrictFiltration
        {
            get { return clearEventLogStrictFiltration; }
            set { clearEventLogStrictFiltration = value; }
        }

        public bool UseEtwApi
        {
            get { return useEtwApi; }
            set { useEtwApi = value; }
        }

        /// <summary>
        /// Compares the fifteen options declared in this class and nothing else: base.Equals is not
        /// called, so Major and Minor take no part. A null argument, or one that is not an
        /// EventCollectorSettings, fails the as-cast and gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            EventCollectorSettings settings = obj as EventCollectorSettings;
            return settings != null &&
                   CollectEventsOnDC == settings.CollectEventsOnDC &&
                   CopyEventsDelayMs == settings.CopyEventsDelayMs &&
                   WaitLogCollectionInFastCollect == settings.WaitLogCollectionInFastCollect &&
                   CollectRootDomain == settings.CollectRootDomain &&
                   CollectCurrentDomain == settings.CollectCurrentDomain &&
                   CollectAAL == settings.CollectAAL &&
                   MaxDomainControllersAsync == settings.MaxDomainControllersAsync &&
                   CollectTimeout == settings.CollectTimeout &&
                   FastCollectTimeout == settings.FastCollectTimeout &&
                   LimitCopyFiles == settings.LimitCopyFiles &&
                   SaveStatistic == settings.SaveStatistic &&
                   CollectEventsDelayMs == settings.CollectEventsDelayMs &&
                   RestartCountLimit == settings.RestartCountLimit &&
                   ClearEventLogStrictFiltration == settings.ClearEventLogStrictFiltration &&
                   UseEtwApi == settings.UseEtwApi;
        }
    }
}
