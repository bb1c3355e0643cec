/*
 * Plain holders for event-collection and file-copy figures kept per domain controller.
 * DcEventCollectionStatistic records how far collection has read and when it last ran, and prints
 * that state with each time in one fixed text form. DcEventCollectorStats holds read and write
 * counts and elapsed milliseconds. DcFileCopyStats holds copy totals that can be merged with the +
 * operator, which writes into its left operand.
 */
using System;

using Ellavan.Common.Services.Time;

namespace Ellavan.ADA.Common.EventCollector
{
    public class DcEventCollectionStatistic
    {
        private string domainControllerName;
        private string lastEventRecordNumber;
        private DateTime lastEventTime;
        private DateTime lastSuccessCollection;
        private DateTime lastCollectionTry;

        public string DomainControllerName
        {
            get { return domainControllerName; }
            set { domainControllerName = value; }
        }

        public string LastEventRecordNumber
        {
            get { return lastEventRecordNumber; }
            set { lastEventRecordNumber = value; }
        }

        public DateTime LastEventTime
        {
            get { return lastEventTime; }
            set { lastEventTime = value; }
        }

        public DateTime LastSuccessCollection
        {
            get { return lastSuccessCollection; }
            set { lastSuccessCollection = value; }
        }

        public DateTime LastCollectionTry
        {
            get { return lastCollectionTry; }
            set { lastCollectionTry = value; }
        }

        /// <summary>
        /// Builds one line of text from all five fields. Each DateTime is passed through
        /// DateTimeFunctions.DateTimeToUtcUnderscoreStringWithoutMs, so all three times share one
        /// format. A null DomainControllerName or LastEventRecordNumber is appended as empty text
        /// rather than throwing.
        /// </summary>
        public override string ToString()
        {
            return "{DomainControllerName = " +
                DomainControllerName +
                    "  LastEventRecordNumber = " +
                LastEventRecordNumber +
                "  LastEventTime = " +
                DateTimeFunctions.DateTimeToUtcUnderscoreStringWithoutMs(LastEventTime) +
                "  LastSuccessCollection = " +
                DateTimeFunctions.DateTimeToUtcUnderscoreStringWithoutMs(LastSuccessCollection) +
                "  LastCollectionTry = " +
                DateTimeFunctions.DateTimeToUtcUnderscoreStringWithoutMs(LastCollectionTry) +
                "}";
        }
    }

    public class DcEventCollectorStats
    {
        private ulong msecTotalCollect = 0;
        private ulong msecReadEventLog = 0;

        private ulong numRecordsReaded = 0;
        private ulong numRecordsWrited = 0;

        /// <summary>
        /// Starts as the local time (DateTime.Now, not UTC) at the moment of construction, until a
        /// caller sets it.
        /// </summary>
        private DateTime lastOperationTime = System.DateTime.Now;

        public DcEventCollectorStats() { }

        public DateTime LastOperationTime
        {
            get { return lastOperationTime; }
            set { lastOperationTime = value; }
        }

        public UInt64 MsecTotalCollect
        {
            get { return msecTotalCollect; }
            set { msecTotalCollect = value; }
        }

        public UInt64 MsecReadEventLog
        {
            get { return msecReadEventLog; }
            set { msecReadEventLog = value; }
        }

        public UInt64 NumRecordsReaded
        {
            get { return numRecordsReaded; }
            set { numRecordsReaded = value; }
        }

        public UInt64 NumRecordsWrited
        {
            get { return numRecordsWrited; }
            set { numRecordsWrited = value; }
        }
    }

    /// <summary>
    /// Marked serializable. Every counter starts at zero and LastOperationTime starts at the local
    /// time of construction, so a new instance stands for an empty copy run.
    /// </summary>
    [Serializable]
    public class DcFileCopyStats
    {
        private string dcName;
        private DateTime lastOperationTime = System.DateTime.Now;
        private UInt64 copiedBytes = 0;
        private UInt64 msecCopyTime = 0;
        private UInt64 numFileLeftInQueue = 0;
        private UInt64 numFileCopied = 0;

        public DcFileCopyStats(string dcName)
        {
            // Sets the name through the DcName property. The parameterless constructor below
            // leaves DcName null instead.
            this.DcName = dcName;
        }

        public DcFileCopyStats() { }

        public string DcName
        {
            get { return dcName; }
            set { dcName = value; }
        }

        public DateTime LastOperationTime
        {
            get { return lastOperationTime; }
            set { lastOperationTime = value; }
        }

        public UInt64 bytesCopied
        {
            get { return copiedBytes; }
            set { copiedBytes = value; }
        }

        public UInt64 MsecCopyTime
        {
            get { return msecCopyTime; }
            set { msecCopyTime = value; }
        }

        public UInt64 NumFileLeftInQueue
        {
            get { return numFileLeftInQueue; }
            set { numFileLeftInQueue = value; }
        }

        public UInt64 NumFileCopied
        {
            get { return numFileCopied; }
            set { numFileCopied = value; }
        }

        /// <summary>
        /// Changes obj1 in place and returns that same object, so any other reference to obj1 also
        /// sees the new totals. Bytes, milliseconds and copied-file counts are summed,
        /// LastOperationTime is replaced by obj2's, and DcName and NumFileLeftInQueue keep obj1's
        /// values. For example, 100 bytes and 3 files plus 50 bytes and 2 files leaves obj1 at 150
        /// bytes and 5 files. A null obj1 or obj2 throws NullReferenceException.
        /// </summary>
        public static DcFileCopyStats operator +(DcFileCopyStats obj1, DcFileCopyStats obj2)
        {
            obj1.bytesCopied += obj2.bytesCopied;

            obj1.MsecCopyTime += obj2.MsecCopyTime;
            obj1.NumFileCopied += obj2.NumFileCopied;
            obj1.LastOperationTime = obj2.LastOperationTime;
            return obj1;
        }
    }
}
