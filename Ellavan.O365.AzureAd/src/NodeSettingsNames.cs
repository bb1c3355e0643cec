/*
 * Holds the string keys used to build and read AzureAD audit nodes. It covers property and
 * attribute change node types and their fields, activity record and initiator fields, membership
 * entries, shared nodes and scope keys. Most constants are internal; the scope keys and
 * IsMigration are public, so other assemblies can reference them.
 */
namespace Ellavan.O365.AzureAd
{
    /// <summary>
    /// Provide AzureAd-specific name for node properties
    /// </summary>
    public static class NodeSettingsNames
    {
        /// <summary>
        /// Property entries: the container name, the node type of each entry, and the Name and
        /// Value keys inside it.
        /// </summary>
        internal const string PropertiesNodeName = "Properties";
        internal const string PropertyNodeType = "PropertyValue";

        internal const string PropertyName = "Name";
        internal const string PropertyValue = "Value";

        internal const string AttributesNodeName = "Attributes";

        /// <summary>
        /// Attribute change node types for a single value, multiple values, a change reverted back,
        /// a name only, and a name with a value.
        /// </summary>
        internal const string SingleValueNodeType = "PropertyChange";

        internal const string MultiValueNodeType = "PropertyMultipleChange";

        internal const string ModifiedAndRevertedBackNode = "PropertyRevertedChange";

        internal const string PropertyNameOnlyNodeType = "PropertyNameChange";

        internal const string PropertyNameValueNodeType = "PropertyNameValue";

        /// <summary>
        /// Several keys share the value Name (PropertyName, AttributeName, Who and the membership
        /// name keys), and OriginatingServer and Where share Where. A key string alone therefore
        /// does not tell which field is meant.
        /// </summary>
        internal const string AttributeName = "Name";
        internal const string AttributeInternalName = "InternalName";
        internal const string OldValue = "OldValue";
        internal const string NewValue = "NewValue";
        internal const string Value = "Value";
        internal const string AddedValues = "AddedValues";
        internal const string RemovedValues = "RemovedValues";

        // Maapi event node
        internal const string ActivityRecordNodeType = "ActivityRecord";
        /// <summary>
        /// Activity record fields, which go with the ActivityRecord node type key above.
        /// </summary>
        internal const string TimeDetected = "TimeDetected";
        internal const string ObjectType = "ObjectType";
        internal const string ObjectPath = "ObjectPath";
        internal const string OriginatingServer = "Where";
        internal const string Action = "Action";
        internal const string CorrelationId = "CorrelationId";
        internal const string ObjectMembershipId = "ObjectMembershipId";
        internal const string InitiatorInfoNodeList = "InitiatorInfoList";
        internal const string InitiatorNodeType = "InitiatorInfo";
        internal const string AccountNodeType = "Account";
        internal const string AccountNodeName = "Account";
        internal const string Who = "Name";
        internal const string When = "Time";
        internal const string Where = "Where";
        internal const string NetworkInfoNodeName = "NetworkItems";
        internal const string NetworkInfoNodeType = "NetworkInfo";
        internal const string Workstation = "Workstation";
        internal const string MacAddress = "MacAddress";
        /// <summary>
        /// Membership keys: the account entry's id, name, SID and TimeChanged, plus a Groups list
        /// whose Group entries carry name, SID, domain and id.
        /// </summary>
        internal const string MembershipNodeType = "MembershipAccount";
        internal const string MembershipNodeAccountId = "Id";
        internal const string MembershipNodeAccountName = "Name";
        internal const string MembershipNodeAccountSid = "Sid";
        internal const string MembershipNodeTimeChanged = "TimeChanged";
        internal const string MembershipNodeGroupList = "Groups";
        internal const string MembershipGroupNodeType = "Group";
        internal const string MembershipGroupName = "Name";
        internal const string MembershipGroupSid = "Sid";
        internal const string MembershipGroupDomain = "Domain";
        internal const string MembershipGroupId = "Id";

        // "MembershipEntry"
        internal const string MembershipEntryNodeType = "MembershipEntry";

        // "MembershipId
        internal const string MembershipEntryMembershipId = "MembershipId";
        // "GroupId"
        internal const string MembershipEntryGroupId = "GroupId";

        internal const string ProductId = "ProductId";

        internal const string SharedNodeType = "SharedNode";
        internal const string SharedNodeAttributeName = "SNID";

        //Scope Group 
        public const string AuditSystem = "AuditSystem";

        //Scope
        public const string ManagedObjectId = "ManagedObject";
        /// <summary>
        /// ManagedObjectId holds the value ManagedObject, not its own field name, so matching must
        /// use the constant rather than the identifier text.
        /// </summary>
        public const string ManagedObjectDisplayName = "MoDisplayName";
        public const string AuditItemType = "AuditItemType";
        public const string AuditItemValue = "AuditItemValue";
        internal const string NodeTime = "NodeTime";

        //Migration Flag
        public const string IsMigration = "IsMigration";
    }
}
