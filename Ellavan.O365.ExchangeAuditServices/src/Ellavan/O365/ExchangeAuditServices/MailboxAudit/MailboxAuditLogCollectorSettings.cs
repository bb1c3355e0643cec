/*
 * Holds the per-managed-object settings for mailbox audit collection, which are XML-serialized to
 * a settings file. Tuning values such as event limits, debug pauses and corrupted-mailbox
 * thresholds are stored in the file. The managed object name, its Guid and the short-term archive
 * path are marked XmlIgnore, and the caller fills them in each time the settings are loaded or
 * created. ToString builds a text dump for tracing.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Ellavan.O365.ExchangeAuditServices.MailboxAudit
{
    [Serializable]
    public class MailboxAuditLogCollectorSettings
    {
        private string _managedObject;
        /// <summary>
        /// Stays Guid.Empty until the settings manager assigns the real managed object Guid.
        /// </summary>
        private Guid _managedObjectGuid = Guid.Empty;

        private bool _extendedLogging = false;
        private int _maxCollectEvents;
        private int _eventCountPerAdevtFile;
        private double _initialCollectionGap;
        private int _dbgPause;
        private int _beforeCollectDbgPause;
        private string _shortTermArchivePath;
        /// <summary>
        /// These defaults hold when the settings file lacks these elements, because the serializer
        /// runs field initializers first. They also hold for newly created settings, since
        /// GetSettings' initializer does not touch them.
        /// </summary>
        private int _corruptedMailboxMaxIntervalCount = 50;
        private int _corruptedMailboxMinInterval = 60;
        private int _corruptedMailboxMaxInitialIntervalCount = 10;

        /// <summary>
        /// Starts with one entry. Assigning a new collection through the setter replaces it
        /// entirely.
        /// </summary>
        private Collection<string> _corruptedMailboxErrorMessages = new Collection<string>
        {
            "corrupted"
        };

        /// <summary>
        /// XmlIgnore keeps this out of the settings file. GetSettings reassigns it after every
        /// load, along with ManagedObjectGuid and ShortTermArchivePath.
        /// </summary>
        [XmlIgnore]
        public string ManagedObject
        {
            get { return _managedObject; }
            set { _managedObject = value; }
        }

        [XmlIgnore]
        public Guid ManagedObjectGuid
        {
            get { return _managedObjectGuid; }
            set { _managedObjectGuid = value; }
        }

        public bool ExtendedLogging
        {
            get { return _extendedLogging; }
            set { _extendedLogging = value; }
        }

        /// <summary>
        /// This value is persisted. Only the path that creates settings copies the caller's
        /// maxEvents, so a loaded file keeps its stored value even if the caller passes a different
        /// one.
        /// </summary>
        public int MaxCollectEvents
        {
            get { return _maxCollectEvents; }
            set { _maxCollectEvents = value; }
        }

        public int EventCountPerAdevtFile
        {
            get { return _eventCountPerAdevtFile; }
            set { _eventCountPerAdevtFile = value; }
        }

        /// <summary>
        /// Newly created settings use 2.
        /// </summary>
        public double InitialCollectionGap
        {
            get { return _initialCollectionGap; }
            set { _initialCollectionGap = value; }
        }

        /// <summary>
        /// ToString lists this value and BeforeCollectDbgPause only when they are above zero.
        /// </summary>
        public int DbgPause
        {
            get { return _dbgPause; }
            set { _dbgPause = value; }
        }

        public int BeforeCollectDbgPause
        {
            get { return _beforeCollectDbgPause; }
            set { _beforeCollectDbgPause = value; }
        }

        /// <summary>
        /// Not persisted, because the settings file itself is located through this archive path, so
        /// the caller supplies it.
        /// </summary>
        [XmlIgnore]
        public string ShortTermArchivePath
        {
            get { return _shortTermArchivePath; }
            set { _shortTermArchivePath = value; }
        }

        public int CorruptedMailboxMaxIntervalCount
        {
            get { return _corruptedMailboxMaxIntervalCount; }
            set { _corruptedMailboxMaxIntervalCount = value; }
        }

        public int CorruptedMailboxMinInterval
        {
            get { return _corruptedMailboxMinInterval; }
            set { _corruptedMailboxMinInterval = value; }
        }

        public int CorruptedMailboxMaxInitialIntervalCount
        {
            get { return _corruptedMailboxMaxInitialIntervalCount; }
            set { _corruptedMailboxMaxInitialIntervalCount = value; }
        }

        public Collection<string> CorruptedMailboxErrorMessages
        {
            get { return _corruptedMailboxErrorMessages; }
            set { _corruptedMailboxErrorMessages = value; }
        }

        /// <summary>
        /// Every entry, including the first, is prefixed by a semicolon and a newline, so the
        /// output starts with that separator. The corrupted-mailbox settings are left out.
        /// </summary>
        public override string ToString()
        {
            var newLine = "; " + Environment.NewLine;
            var result = string.Empty;
            result += newLine + "ManagedObject=" + ManagedObject;
            // The D format gives 32 hex digits separated by hyphens, with no braces.
            result += newLine + "ManagedObjectGuid=" + ManagedObjectGuid.ToString("D");
            result += newLine + "MaxCollectEvents=" + MaxCollectEvents.ToString();
            result += newLine + "ExtendedLogging=" + ExtendedLogging.ToString();
            if (DbgPause > 0)
                result += newLine + "DbgPause=" + DbgPause.ToString();
            if (BeforeCollectDbgPause > 0)
                result += newLine + "BeforeCollectDbgPause=" + BeforeCollectDbgPause.ToString();
            result += newLine + "EventCountPerAdevtFile=" + EventCountPerAdevtFile.ToString();
            result += newLine + "InitialCollectionGap=" + InitialCollectionGap.ToString();
            result += newLine + "ShortTermArchive=" + ShortTermArchivePath;
            return result;
        }
    }
}
