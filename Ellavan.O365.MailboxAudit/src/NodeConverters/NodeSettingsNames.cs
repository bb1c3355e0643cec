/*
 * Holds string constants that name node types and attribute keys, grouped into modified
 * properties, attribute changes, basic activity, initiator and network details, membership, shared
 * nodes and mailbox activity records. The class only declares constants. Most are internal to this
 * assembly. The audit system, managed object, audit item and migration names are public. Several
 * constants hold the same string under different names.
 */
namespace Ellavan.O365.MailboxAudit.NodeConverters
{
	public static class NodeSettingsNames
	{
		//--------------------------------
		//	Modified Property
		//--------------------------------
		internal const string PropertiesNodeName = "Properties";
		internal const string PropertyNodeType = "PropertyValue";
		/// <summary>
		/// Holds the same string "Name" as AttributeName, Who, MembershipNodeAccountName and
		/// MembershipGroupName. Each is a separate constant, so changing one leaves the others as
		/// they are.
		/// </summary>
		internal const string PropertyName = "Name";
		internal const string PropertyValue = "Value";

		//--------------------------------
		//	Attributes
		//--------------------------------
		internal const string AttributesNodeName = "Attributes";
		/// <summary>
		/// These four change node type names are distinct strings, and a new change kind needs its
		/// own value to be told apart from them.
		/// </summary>
		internal const string SingleValueNodeType = "PropertyChange";
		internal const string MultiValueNodeType = "PropertyMultipleChange";
		internal const string ModifiedAndRevertedBackNode = "PropertyRevertedChange";
		internal const string PropertyNameOnlyNodeType = "PropertyNameChange";
		internal const string AttributeName = "Name";
		internal const string AttributeInternalName = "InternalName";
		internal const string OldValue = "OldValue";
		internal const string NewValue = "NewValue";
		internal const string AddedValues = "AddedValues";
		internal const string RemovedValues = "RemovedValues";
		
		//--------------------------------
		//	Basic activity
		//--------------------------------
		internal const string ActivityRecordNodeType = "ActivityRecord";
		internal const string TimeDetected = "TimeDetected";
		internal const string ObjectType = "ObjectType";
		internal const string ObjectPath = "ObjectPath";
        /// <summary>
        /// Holds the same value "Where" as the Where constant in the initiator section.
        /// </summary>
        internal const string OriginatingServer = "Where";
        internal const string Action = "Action";
		internal const string CorrelationId = "CorrelationId";
		internal const string ObjectMembershipId = "ObjectMembershipId";

		//--------------------------------
		//	Who When Where
		//--------------------------------
		internal const string InitiatorInfoNodeList = "InitiatorInfoList";
        internal const string InitiatorNodeType = "InitiatorInfo";
        /// <summary>
        /// AccountNodeType and AccountNodeName both hold "Account".
        /// </summary>
        internal const string AccountNodeType = "Account";
		internal const string AccountNodeName = "Account";
        internal const string Who = "Name";
        internal const string When = "Time";
        internal const string Where = "Where";

		// network info
		internal const string NetworkInfoNodeName = "NetworkItems";
        internal const string NetworkInfoNodeType = "NetworkInfo";
        internal const string Workstation = "Workstation";
        internal const string MacAddress = "MacAddress";

		//--------------------------------
		//	Membership
		//--------------------------------
		internal const string MembershipNodeType = "MembershipAccount";
		/// <summary>
		/// The account and group Id keys share "Id", and the account and group Sid keys share
		/// "Sid", so only the enclosing node type tells them apart.
		/// </summary>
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
		internal const string MembershipEntryNodeType = "MembershipEntry";
		/// <summary>
		/// Holds a different string from the "Id" keys above, so a membership entry's ids are
		/// stored under names of their own.
		/// </summary>
		internal const string MembershipEntryMembershipId = "MembershipId";
		internal const string MembershipEntryGroupId = "GroupId";

        internal const string ProductId = "ProductId";

		/// <summary> Audit system attribute </summary>
		public const string AuditSystem = "AuditSystem";
		/// <summary> Managed object id attribute </summary>
		public const string ManagedObjectId = "ManagedObject";
		/// <summary> Managed object display name attribute </summary>
		public const string ManagedObjectDisplayName = "MoDisplayName";
		/// <summary> Audit item type </summary>
		public const string AuditItemType = "AuditItemType";
		/// <summary> Audit item value </summary>
		public const string AuditItemValue = "AuditItemValue";

		/// <summary>
		/// SharedNodeType is paired with the attribute key SNID.
		/// </summary>
		internal const string SharedNodeType = "SharedNode";
		internal const string SharedNodeAttributeName = "SNID";

		internal const string NodeTime = "NodeTime";

		/// <summary> Is create node in migration mode </summary>
		public const string IsMigration = "IsMigration";
		
		/// <summary>
		/// The constant names say MailboxAudit, but the values are MailboxActivityRecord and
		/// MailboxActivityDetail, so code must reference these constants rather than build the
		/// strings from the names.
		/// </summary>
		internal const string MailboxAuditRecordNodeType = "MailboxActivityRecord";
		internal const string MailboxAuditDetailNodeType = "MailboxActivityDetail";
		internal const string DetailTypeAttr = "DetailType";
		internal const string DetailValueAttr = "DetailValue";
	}
}
