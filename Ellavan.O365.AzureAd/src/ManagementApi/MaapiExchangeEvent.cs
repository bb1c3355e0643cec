/*
 * Holds one Exchange audit record as plain get/set properties over private fields, with no logic
 * between them. Identity rests only on the inherited Id: Equals, GetHashCode and ToString all read
 * it, so two events with the same Id compare equal whatever their other fields hold. The three
 * collections (Parameters, AffectedItems, Folders) are created with the object and exposed through
 * getters only, so callers add to them in place rather than replace them. Folder, DestFolder, Item
 * and Mailbox start as new empty objects, so reading them never yields null unless a caller
 * assigns null through the setter.
 */
namespace Ellavan.O365.AzureAd.ManagementApi
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;

	public class MaapiExchangeEvent : AuditLogEvent
	{
		private Guid organizationId;
		private AuditLogRecordType recordType;
		private bool resultStatus;
		private string userKey;
		private UserType userType;
		private string workload;
		private string objectId;
		private string userId;
		private bool externalAccess;
		private string organizationName;
		private string originatingServer;
		/// <summary>
		/// Readonly and created here, so the same list lives for the whole life of the event;
		/// Parameters hands out this instance, and entries added through it land directly in the
		/// event.
		/// </summary>
		private readonly List<MaapiProperty> parameters = new List<MaapiProperty>();
		private string itemSubject;
		private string clientInfoString;
		private string clientIpAddress;
		private string clientMachineName;
		private string clientProcessName;
		private string clientVersion;
		private string internalLogonType;
		private bool crossMailboxOperation;
		private string logonUserDisplayName;
		private string operationResult;
		private string logonUserSid;
		private string logonType;
		private string sendAsUserMailboxGuid;
		private string sendAsUserSmtp;
		private string sendOnBehalfOfUserSmtp;
		private string sendOnBehalfOfUserMailboxGuid;
		/// <summary>
		/// Starts as an empty folder rather than null, so code can read its members without a null
		/// check until a setter replaces it.
		/// </summary>
		private MailboxAuditLogFolder folder = new MailboxAuditLogFolder();
		private MailboxAuditLogFolder destFolder = new MailboxAuditLogFolder();
		private AffectedItem item = new AffectedItem();
		private Mailbox mailbox = new Mailbox();
		/// <summary>
		/// Like parameters, these two collections cannot be swapped out; they exist from
		/// construction and start empty.
		/// </summary>
		private readonly Collection<AffectedItem> affectedItems = new Collection<AffectedItem>();
		private readonly Collection<MailboxAuditLogFolder> folders = new Collection<MailboxAuditLogFolder>();
		public MaapiExchangeEvent()
		{
		}
		public Guid OrganizationId
		{
			get
			{
				return organizationId;
			}
			set
			{
				organizationId = value;
			}
		}
		public AuditLogRecordType RecordType
		{
			get
			{
				return recordType;
			}
			set
			{
				recordType = value;
			}
		}
		public bool ResultStatus
		{
			get
			{
				return resultStatus;
			}
			set
			{
				resultStatus = value;
			}
		}
		public string UserKey
		{
			get
			{
				return userKey;
			}
			set
			{
				userKey = value;
			}
		}
		public UserType UserType
		{
			get
			{
				return userType;
			}
			set
			{
				userType = value;
			}
		}
		public string Workload
		{
			get
			{
				return workload;
			}
			set
			{
				workload = value;
			}
		}
		public string ObjectId
		{
			get
			{
				return objectId;
			}
			set
			{
				objectId = value;
			}
		}
		public string UserId
		{
			get
			{
				return userId;
			}
			set
			{
				userId = value;
			}
		}
		public bool ExternalAccess
		{
			get
			{
				return externalAccess;
			}
			set
			{
				externalAccess = value;
			}
		}
		public string OrganizationName
		{
			get
			{
				return organizationName;
			}
			set
			{
				organizationName = value;
			}
		}
		public string OriginatingServer
		{
			get
			{
				return originatingServer;
			}
			set
			{
				originatingServer = value;
			}
		}
		/// <summary>
		/// There is no setter, so a caller fills or clears the returned list rather than assigning
		/// a new one.
		/// </summary>
		public List<MaapiProperty> Parameters
		{
			get
			{
				return parameters;
			}
		}
		public string ItemSubject
		{
			get
			{
				return itemSubject;
			}
			set
			{
				itemSubject = value;
			}
		}
		public string ClientInfoString
		{
			get
			{
				return clientInfoString;
			}
			set
			{
				clientInfoString = value;
			}
		}
		public string ClientIpAddress
		{
			get
			{
				return clientIpAddress;
			}
			set
			{
				clientIpAddress = value;
			}
		}
		public string ClientMachineName
		{
			get
			{
				return clientMachineName;
			}
			set
			{
				clientMachineName = value;
			}
		}
		public string ClientProcessName
		{
			get
			{
				return clientProcessName;
			}
			set
			{
				clientProcessName = value;
			}
		}
		public string ClientVersion
		{
			get
			{
				return clientVersion;
			}
			set
			{
				clientVersion = value;
			}
		}
		public string InternalLogonType
		{
			get
			{
				return internalLogonType;
			}
			set
			{
				internalLogonType = value;
			}
		}
		public bool CrossMailboxOperation
		{
			get
			{
				return crossMailboxOperation;
			}
			set
			{
				crossMailboxOperation = value;
			}
		}
		public string LogonUserDisplayName
		{
			get
			{
				return logonUserDisplayName;
			}
			set
			{
				logonUserDisplayName = value;
			}
		}
		public string OperationResult
		{
			get
			{
				return operationResult;
			}
			set
			{
				operationResult = value;
			}
		}
		public string LogonUserSid
		{
			get
			{
				return logonUserSid;
			}
			set
			{
				logonUserSid = value;
			}
		}
		public string LogonType
		{
			get
			{
				return logonType;
			}
			set
			{
				logonType = value;
			}
		}
		public string SendAsUserMailboxGuid
		{
			get
			{
				return sendAsUserMailboxGuid;
			}
			set
			{
				sendAsUserMailboxGuid = value;
			}
		}
		public string SendAsUserSmtp
		{
			get
			{
				return sendAsUserSmtp;
			}
			set
			{
				sendAsUserSmtp = value;
			}
		}
		public string SendOnBehalfOfUserSmtp
		{
			get
			{
				return sendOnBehalfOfUserSmtp;
			}
			set
			{
				sendOnBehalfOfUserSmtp = value;
			}
		}
		public string SendOnBehalfOfUserMailboxGuid
		{
			get
			{
				return sendOnBehalfOfUserMailboxGuid;
			}
			set
			{
				sendOnBehalfOfUserMailboxGuid = value;
			}
		}
		/// <summary>
		/// Unlike the collection properties, these object properties can be replaced, including
		/// with null, which removes the default empty instance.
		/// </summary>
		public MailboxAuditLogFolder Folder
		{
			get
			{
				return folder;
			}
			set
			{
				folder = value;
			}
		}
		public MailboxAuditLogFolder DestFolder
		{
			get
			{
				return destFolder;
			}
			set
			{
				destFolder = value;
			}
		}
		public AffectedItem Item
		{
			get
			{
				return item;
			}
			set
			{
				item = value;
			}
		}
		public Mailbox Mailbox
		{
			get
			{
				return mailbox;
			}
			set
			{
				mailbox = value;
			}
		}
		public Collection<AffectedItem> AffectedItems
		{
			get
			{
				return affectedItems;
			}
		}
		public Collection<MailboxAuditLogFolder> Folders
		{
			get
			{
				return folders;
			}
		}
		/// <summary>
		/// The as-cast gives null both for a null argument and for any other type, and either case
		/// returns false without comparing Ids.
		/// </summary>
		public override bool Equals(object obj)
		{
			MaapiExchangeEvent maapiExchangeEvent = obj as MaapiExchangeEvent;
			if (maapiExchangeEvent != null)
			{
				return Equals(maapiExchangeEvent);
			}
			return false;
		}
		/// <summary>
		/// Only the inherited Id is compared, so two events with identical Ids but different fields
		/// are equal.
		/// </summary>
		public bool Equals(MaapiExchangeEvent evt)
		{
			return base.Id == evt.Id;
		}
		/// <summary>
		/// Hashes the same Id that Equals compares, so equal events share a hash code and
		/// hash-based sets and dictionaries hold at most one event per Id.
		/// </summary>
		public override int GetHashCode()
		{
			return base.Id.GetHashCode();
		}
		/// <summary>
		/// Renders only the Id, so logs or displays that use this show no other event details.
		/// </summary>
		public override string ToString()
		{
			return base.Id.ToString();
		}
	}
}
