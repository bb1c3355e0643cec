/*
 * Records which domain a data collection targets, its type, and the UTC time the object was
 * created. All three are fixed by the constructor, since the setters are private.
 */
using System;

namespace Ellavan.ADA.Common.Settings
{
    public class DataCollectionSettings
    {
        private string domainName;
        private DateTime dataCollectionStartTime;
        private DataCollectionType dataCollectionType;

        public DataCollectionSettings(string domainName, DataCollectionType dataCollectionType)
        {
            DomainName = domainName;
            // The start time is taken when the object is built, not passed in by the caller.
            DataCollectionStartTime = DateTime.UtcNow;
            DataCollectionType = dataCollectionType;
        }

        public string DomainName
        {
            get => domainName;
            private set => domainName = value;
        }

        public DateTime DataCollectionStartTime
        {
            get => dataCollectionStartTime;
            private set => dataCollectionStartTime = value;
        }

        public DataCollectionType DataCollectionType
        {
            get => dataCollectionType;
            private set => dataCollectionType = value;
        }
    }
}
