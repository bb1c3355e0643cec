/*
 * Holds the bookmark of the last collected admin audit log event, meaning its run time and
 * identity, in a form XmlSerializer can read and write.
 */
using System;
using System.Xml.Serialization;

namespace Ellavan.ADA.Common.Exchange2010.DataCollection
{
    [XmlRoot("AalDataCollectionSettings")]
    public class AalDataCollectionSettings
    {
        /// <summary>
        /// DateTime.MinValue marks that nothing has been collected yet; the V1 collector treats
        /// this value as a first run.
        /// </summary>
        private DateTime lastCollectedEventRunTime = DateTime.MinValue;
        private string lastCollectedEventIdentity = string.Empty;

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor.
        /// </summary>
        public AalDataCollectionSettings()
        {
        }

        public DateTime LastCollectedEventRunTime
        {
            get { return lastCollectedEventRunTime; }
            set { lastCollectedEventRunTime = value; }
        }

        public string LastCollectedEventIdentity
        {
            get { return lastCollectedEventIdentity; }
            set { lastCollectedEventIdentity = value; }
        }
    }
}
