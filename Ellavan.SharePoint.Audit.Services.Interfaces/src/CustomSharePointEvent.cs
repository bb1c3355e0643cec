// Written from its callers (171 ConfigurationSynchronizer, BackgroundTaskManagerHelper,
// SynchronizationTaskHelper): an event SharePoint reported that the instance could not parse; the
// event cache keeps it apart from the parsed ones, as it came.
using System;
using System.Runtime.Serialization;

namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    [DataContract]
    public class CustomSharePointEvent
    {
        [DataMember] public Guid SiteId { get; set; }
        [DataMember] public DateTime Occurred { get; set; }
        /// <summary>The event's data as SharePoint gave it.</summary>
        [DataMember] public string EventData { get; set; }
    }
}
