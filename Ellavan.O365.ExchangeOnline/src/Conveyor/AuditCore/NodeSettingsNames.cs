/*
 * Gathers the string names that audit records use for node types, child node lists and attribute
 * or field keys, grouped by the part of a record they describe: property values, change entries,
 * activity details, initiator and network data, membership data, shared nodes and mailbox activity
 * details. Most are internal and visible only inside this assembly. The six field names are
 * public, so other assemblies can read them. Several constants share one string, so a name only
 * means something together with the node type that carries it.
 */
namespace Ellavan.O365.ExchangeOnline.Conveyor.AuditCore
{
    public static class NodeSettingsNames
    {
        #region Parameters nodes

        internal const string PropertiesNodeName = "Properties";

        internal const string PropertyNodeType = "PropertyValue";

        /// <summary>
        /// The value "Name" is also used by AttributeName, Who, MembershipNodeAccountName and
        /// MembershipGroupName, so a lookup by this string alone cannot tell these attributes
        /// apart.
        /// </summary>
        internal const string PropertyName = "Name";

        internal const string PropertyValue = "Value";

        #endregion

        #region Attributes nodes

        internal const string AttributesNodeName = "Attributes";

        #region List change attributes

        /// <summary>
        /// The four change node types that follow separate a single-value change, a multi-value
        /// change, a value changed and then set back, and a change that records only the property
        /// name.
        /// </summary>
        internal const string SingleValueNodeType = "PropertyChange";

        internal const string MultiValueNodeType = "PropertyMultipleChange";

        internal const string ModifiedAndRevertedBackNode = "PropertyRevertedChange";

        internal const string PropertyNameOnlyNodeType = "PropertyNameChange";

        internal const string AttributeName = "Name";

        /// <summary>
        /// Internal name of property
        /// </summary>
        internal const string AttributeInternalName = "InternalName";

        internal const string OldValue = "OldValue";

        internal const string NewValue = "NewValue";

        /// <summary>
        /// AddedValues and RemovedValues are the multi-value counterpart of the OldValue and
        /// NewValue pair.
        /// </summary>
        internal const string AddedValues = "AddedValues";

        internal const string RemovedValues = "RemovedValues";

        #endregion // List change attributes

        #region List details attributes

        internal const string ActivityRecordNodeType = "ActivityRecord";

        internal const string TimeDetected = "TimeDetected";

        internal const string ObjectType = "ObjectType";

        internal const string ObjectPath = "ObjectPath";

        /// <summary>
        /// The value here is "Where", the same as the initiator Where constant, so both attributes
        /// share one key even though the constant names differ.
        /// </summary>
        internal const string OriginatingServer = "Where";

        internal const string Action = "Action";

        internal const string CorrelationId = "CorrelationId";

        internal const string ObjectMembershipId = "ObjectMembershipId";

        #endregion
        
        #region Initiator details attributes

        internal const string InitiatorInfoNodeList = "InitiatorInfoList";

        internal const string InitiatorNodeType = "InitiatorInfo";

        /// <summary>
        /// AccountNodeType and AccountNodeName both hold "Account", so the node type and the node
        /// name match.
        /// </summary>
        internal const string AccountNodeType = "Account";

        internal const string AccountNodeName = "Account";

        internal const string Who = "Name";

        internal const string When = "Time";

        internal const string Where = "Where";

        #endregion

        #region Network información node attributes

        internal const string NetworkInfoNodeName = "NetworkItems";

        internal const string NetworkInfoNodeType = "NetworkInfo";

        internal const string Workstation = "Workstation";

        internal const string MacAddress = "MacAddress";

        #endregion

        #region Membership node attributes

        internal const string MembershipNodeType = "MembershipAccount";

        /// <summary>
        /// The group section repeats "Id", "Name" and "Sid", so these keys must be read together
        /// with MembershipNodeType or MembershipGroupNodeType.
        /// </summary>
        internal const string MembershipNodeAccountId = "Id";

        internal const string MembershipNodeAccountName = "Name";

        internal const string MembershipNodeAccountSid = "Sid";

        internal const string MembershipNodeTimeChanged = "TimeChanged";

        internal const string MembershipNodeGroupList = "Groups";

        #endregion

        #region Membership node group attributes

        internal const string MembershipGroupNodeType = "Group";

        internal const string MembershipGroupName = "Name";

        internal const string MembershipGroupSid = "Sid";

        internal const string MembershipGroupDomain = "Domain";

        internal const string MembershipGroupId = "Id";

        #endregion

        #region Membership entry node

        internal const string MembershipEntryNodeType = "MembershipEntry";

        /// <summary>
        /// A membership entry links the two sections above, with one id for the membership account
        /// and one for the group.
        /// </summary>
        internal const string MembershipEntryMembershipId = "MembershipId";

        internal const string MembershipEntryGroupId = "GroupId";

        #endregion

        #region Product context

        internal const string ProductId = "ProductId";

        #endregion

        #region Shared activity record node

        internal const string SharedNodeType = "SharedNode";

        internal const string SharedNodeAttributeName = "SNID";

        /// <summary>
        /// Node update time
        /// </summary>
        internal const string NodeTime = "NodeTime";

        #endregion // Shared activity record node

        #endregion // Attributes nodes

        #region Fields names

        /// <summary>
        /// Name of flag field that determines whether event is migration one.
        /// </summary>
        public const string IsMigration = "IsMigration";

        /// <summary>
        /// Public const values are copied into the assemblies that use them when those assemblies
        /// compile, so changing one of these strings needs those callers to be rebuilt.
        /// </summary>
        public const string AuditSystem = "AuditSystem";

        public const string ManagedObjectId = "ManagedObject";

        public const string ManagedObjectDisplayName = "MoDisplayName";

        public const string AuditItemType = "AuditItemType";

        public const string AuditItemValue = "AuditItemValue";

        #endregion // Fields names

        /// <summary>
        /// Internal node type
        /// </summary>
        internal const string MailboxAuditRecordNodeType = "MailboxActivityRecord";

        /// <summary>
        /// Detail nodes carry their data as a type and value pair through DetailTypeAttr and
        /// DetailValueAttr.
        /// </summary>
        internal const string MailboxAuditDetailNodeType = "MailboxActivityDetail";

        internal const string DetailTypeAttr = "DetailType";

        internal const string DetailValueAttr = "DetailValue";
    }
}
