/*
 * Models one Azure AD audit event: the operation, the acting and targeted accounts, object and
 * user identifiers, a success flag, the workload, the event type and a list of changed properties.
 * Equality, hashing and the text form all use only the inherited Id, so two events with the same
 * Id count as equal even when every other field differs. Properties has no setter, so XML
 * deserialization adds items to the existing list rather than replacing it.
 */
namespace Ellavan.O365.AzureAd.ManagementApi
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    using Ellavan.O365.AzureAdAuditDataModel.ManagementApi.Attributes;

    public class MaapiAzureAdEvent : AuditLogEvent
    {
        private MaapiAzureAdOperation operationType;

        private string objectId;

        private string userId;

        private bool succeeded;

        /// <summary>
        /// Actor and Target start as empty accounts, so their members can be set without first
        /// creating them; the setters still accept any value, including null.
        /// </summary>
        private Account actor = new Account();

        private Account target = new Account();

        private readonly List<MaapiProperty> properties = new List<MaapiProperty>();

        private WorkloadType workload;

        /// <summary>
        /// A new event is an AzureApplicationAuditEvent unless EventType is set.
        /// </summary>
        private O365EventType eventType = O365EventType.AzureApplicationAuditEvent;

        public MaapiAzureAdEvent()
        {
        }

        public Account Actor
        {
            get => this.actor;
            set => this.actor = value;
        }

        public Account Target
        {
            get => this.target;
            set => this.target = value;
        }

        /// <summary>
        /// The element name records the runtime type, so alias properties keep their type through
        /// XML serialization and deserialization.
        /// </summary>
        [XmlArrayItem("MaapiProperty", typeof(MaapiProperty))]
        [XmlArrayItem("MaapiAliasProperty", typeof(MaapiAliasProperty))]
        [XmlArray]
        public List<MaapiProperty> Properties => this.properties;

        public MaapiAzureAdOperation OperationType
        {
            get => this.operationType;
            set => this.operationType = value;
        }

        public string ObjectId
        {
            get => this.objectId;
            set => this.objectId = value;
        }

        public string UserId
        {
            get => this.userId;
            set => this.userId = value;
        }

        public bool Succeeded
        {
            get => this.succeeded;
            set => this.succeeded = value;
        }

        public WorkloadType Workload
        {
            get => this.workload;
            set => this.workload = value;
        }

        public O365EventType EventType
        {
            get => this.eventType;
            set => this.eventType = value;
        }

        public override bool Equals(object obj)
        {
            var evt = obj as MaapiAzureAdEvent;
            if (evt == null)
            {
                return false;
            }

            return this.Equals(evt);
        }

        /// <summary>
        /// Compares Id alone, which keeps it consistent with GetHashCode; the object overload
        /// filters out null and other types before calling this.
        /// </summary>
        public bool Equals(MaapiAzureAdEvent evt)
        {
            return this.Id.Equals(evt.Id);
        }

        public override int GetHashCode()
        {
            return this.Id.GetHashCode();
        }

        public override string ToString()
        {
            return this.Id.ToString();
        }
    }
}
