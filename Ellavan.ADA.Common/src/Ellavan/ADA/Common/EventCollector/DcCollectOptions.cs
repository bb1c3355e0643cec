/*
 * Holds the settings for collecting events from domain controllers as a flat set of read-write
 * properties, plus a Clone that copies them into a new instance. No constructor sets the fields,
 * so flags default to false, numbers to 0 and strings to null until assigned.
 */
using Ellavan.Common.Services;

namespace Ellavan.ADA.Common.EventCollector
{
    public class DcCollectOptions: ICloneable<DcCollectOptions>
    {
        /// <summary>
        /// Each backing field is read and written only through its matching property below.
        /// </summary>
        private bool collectTimestamps;
        private bool useAgent;
        private bool collectEventsOnDC;
        private bool waitCollectEventsOnDC;
        private bool collectLogonEvents;
        private bool autoAudit;
        private bool collectOnce;
        private string timestampFileName;
        private int copyEventsDelay;
        private bool collectRootDomain;
        private bool collectCurrentDomain;
        private bool collectAAL;
        private int maxDomainControllersAsync;
        private int limitCopyFile;
        private bool saveStatistic;
        private int collectEventsDelay;
        private int restartCountLimit;
        private bool clearEventLogStrictFiltration;
        private bool useEtwApi;
        private string omitPath;
        private string name;

        /// <summary>
        /// Every property is a plain pass-through with no validation or side effects, so setting
        /// one never changes another.
        /// </summary>
        public bool CollectTimestamps
        {
            get { return collectTimestamps; }
            set { collectTimestamps = value; }
        }

        public bool UseAgent
        {
            get { return useAgent; }
            set { useAgent = value; }
        }

        public bool CollectEventsOnDC
        {
            get { return collectEventsOnDC; }
            set { collectEventsOnDC = value; }
        }

        public bool WaitCollectEventsOnDC
        {
            get { return waitCollectEventsOnDC; }
            set { waitCollectEventsOnDC = value; }
        }

        public bool CollectLogonEvents
        {
            get { return collectLogonEvents; }
            set { collectLogonEvents = value; }
        }

        public bool AutoAudit
        {
            get { return autoAudit; }
            set { autoAudit = value; }
        }

        public bool CollectOnce
        {
            get { return collectOnce; }
            set { collectOnce = value; }
        }

        public string TimestampFileName
        {
            get { return timestampFileName; }
            set { timestampFileName = value; }
        }

        /// <summary>
        /// Any int is stored as given, including zero and negatives; no range is checked for this
        /// or the other numeric settings.
        /// </summary>
        public int CopyEventsDelay
        {
            get { return copyEventsDelay; }
            set { copyEventsDelay = value; }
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

        public int LimitCopyFile
        {
            get { return limitCopyFile; }
            set { limitCopyFile = value; }
        }

        public bool SaveStatistic
        {
            get { return saveStatistic; }
            set { saveStatistic = value; }
        }

        public int CollectEventsDelay
        {
            get { return collectEventsDelay; }
            set { collectEventsDelay = value; }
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

        public string OmitPath
        {
            get { return omitPath; }
            set { omitPath = value; }
        }

        /// <summary>
        /// The only property that Clone does not copy.
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Copies each property except Name into a fresh instance, so a clone starts with a null
        /// Name. All copied values are bools, ints or strings, so assigning a property on either
        /// object later never shows in the other.
        /// </summary>
        public DcCollectOptions Clone()
        {
            var clone = new DcCollectOptions();
            clone.AutoAudit = this.AutoAudit;
            clone.ClearEventLogStrictFiltration = this.ClearEventLogStrictFiltration;
            clone.CollectAAL = this.CollectAAL;
            clone.CollectCurrentDomain = this.CollectCurrentDomain;
            clone.CollectEventsDelay = this.CollectEventsDelay;
            clone.CollectEventsOnDC = this.CollectEventsOnDC;
            clone.CollectLogonEvents = this.CollectLogonEvents;
            clone.CollectOnce = this.CollectOnce;
            clone.CollectRootDomain = this.CollectRootDomain;
            clone.CollectTimestamps = this.CollectTimestamps;
            clone.CopyEventsDelay = this.CopyEventsDelay;
            clone.LimitCopyFile = this.LimitCopyFile;
            clone.MaxDomainControllersAsync = this.MaxDomainControllersAsync;
            clone.RestartCountLimit = this.RestartCountLimit;
            clone.SaveStatistic = this.SaveStatistic;
            clone.TimestampFileName = this.TimestampFileName;
            clone.UseAgent = this.UseAgent;
            clone.UseEtwApi = this.UseEtwApi;
            clone.WaitCollectEventsOnDC = this.WaitCollectEventsOnDC;
            clone.OmitPath = this.OmitPath;
            return clone;
        }
    }
}
