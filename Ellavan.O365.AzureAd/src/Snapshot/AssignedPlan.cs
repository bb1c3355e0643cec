using System;

namespace Ellavan.O365.AzureAd.Snapshot
{
    /// <summary>
    /// Service plan assignment record; getters and setters store values unchanged.
    /// </summary>
    public class AssignedPlan
    {
        private DateTimeOffset _AssignedDateTime;
        private string _CapabilityStatus;
        private string _service;
        private Guid _ServicePlanId;

        /// <summary>
        /// 	Gets or sets AssignedDateTime.
        /// Read-only.
        /// Indicates when the service plan was assigned. The Timestamp type represents date and time information usingISO 8601 format and is always in UTC time. For example, midnight UTC on Jan1, 2014 would look like this: '2014-01-01T00:00:00Z'
        /// </summary>
        public DateTimeOffset AssignedDateTime
        {
            get { return _AssignedDateTime; }
            set { _AssignedDateTime = value; }
        }

        /// <summary>
        /// Gets or sets CapabilityStatus.
        /// Read-only.
        /// Condition of the capability assignment. The possible values are Enabled, Warning, Suspended, Deleted, LockedOut.
        /// </summary>
        public string CapabilityStatus
        {
            get { return _CapabilityStatus; }
            set { _CapabilityStatus = value; }
        }

        /// <summary>
        /// Gets or sets Service.
        /// Read-only.
        /// Name of the service; for example, 'Exchange'.
        /// </summary>
        public string Service
        {
            get { return _service; }
            set { _service = value; }
        }

        /// <summary>
        /// Gets or sets ServicePlanId.
        /// Read-only.
        /// A GUID that identifies the service plan. For a complete list of plan GUIDs and their equivalent friendly names, see Product names and service plan identifiers for licensing in the Azure Active Directory documentation.
        /// </summary>
        public Guid ServicePlanId
        {
            get { return _ServicePlanId; }
            set { _ServicePlanId = value; }
        }
    }
}
