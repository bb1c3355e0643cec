/*
 * Serializable record of collection progress for a container. It holds the start of the last
 * collection, its settings, the time of the last historical session, and the time of the last
 * uploaded snapshot for each item.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Sit.Config;

namespace Ellavan.Spa.Common.Sit.Task.Container
{
    [Serializable]
    class CollectionData
    {
        /// <summary>
        /// Times are kept as UTC tick counts and converted through DateTimeHelper in the property
        /// accessors.
        /// </summary>
        private long started;
        private long lastHistoricalSessionCreated;
        private CollectSettings settings;
        private List<SerializableKeyValuePair<string, DateTime>> uploadedSnapshots;

        public CollectionData()
        {
            // The list starts empty, so a newly created record gives the storage helpers an empty
            // list rather than null.
            uploadedSnapshots = new List<SerializableKeyValuePair<string, DateTime>>();
        }

        public DateTime Started
        {
            get { return DateTimeHelper.ConvertFromUtcTicks(started); }
            set { started = DateTimeHelper.ConvertToUtcTicks(value); }
        }

        public DateTime LastHistoricalSessionCreated
        {
            get { return DateTimeHelper.ConvertFromUtcTicks(lastHistoricalSessionCreated); }
            set { lastHistoricalSessionCreated = DateTimeHelper.ConvertToUtcTicks(value);  }
        }

        public CollectSettings Settings
        {
            get { return settings; }
            set { settings = value; }
        }

        public List<SerializableKeyValuePair<string, DateTime>> UploadedSnapshots
        {
            get { return uploadedSnapshots; }
            set { uploadedSnapshots = value; }
        }
    }
}
