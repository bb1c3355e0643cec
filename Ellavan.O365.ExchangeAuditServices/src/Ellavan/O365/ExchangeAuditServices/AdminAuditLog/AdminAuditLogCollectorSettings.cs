/*
 * Holds the collector's settings as an XML-serializable object: the number of events per output
 * file and a flag that disables validation. The managed object GUID is excluded from
 * serialization, so a loaded object has an empty GUID until the settings manager assigns the
 * caller's GUID. ToString builds a diagnostic text of all three values.
 */
using System;
using System.Xml.Serialization;

namespace Ellavan.O365.ExchangeAuditServices.AdminAuditLog
{
    [Serializable]

    public class AdminAuditLogCollectorSettings
    {
        private Guid managedObjectGuid = Guid.Empty;

        /// <summary>
        /// Not written to or read from the settings file;
        /// AdminAuditLogCollectorSettingsManager.GetSettings sets it after every load.
        /// </summary>
        [XmlIgnore]

        public Guid ManagedObjectGuid
        {
            get
            {
                Guid guid = managedObjectGuid;

                return guid;
            }
            set
            {
                managedObjectGuid = value;
            }
        }
        /// <summary>
        /// When no settings file exists, the settings manager sets this to 100.
        /// </summary>
        private int eventCountPerAdevtFile;

        public int EventCountPerAdevtFile
        {
            get
            {
                int eventCountPerAdevtFile = this.eventCountPerAdevtFile;

                return eventCountPerAdevtFile;
            }
            set
            {
                eventCountPerAdevtFile = value;
            }
        }
        private bool disableValidation;

        public bool DisableValidation
        {
            get
            {
                bool disableValidation = this.disableValidation;

                return disableValidation;
            }
            set
            {
                disableValidation = value;
            }
        }

        public override string ToString()
        {
            string header = "[Session Settings]" + Environment.NewLine;
            // The GUID uses the "B" format, which places it in braces, and booleans print as True
            // or False.
            string result = string.Empty + header + "  ManageObjectGuid = " + ManagedObjectGuid.ToString("B") + header + "  EventCountPerAdevtFile = " + EventCountPerAdevtFile.ToString() + header + "  DisableValidation = " + DisableValidation.ToString();

            return result;
        }
    }
}
