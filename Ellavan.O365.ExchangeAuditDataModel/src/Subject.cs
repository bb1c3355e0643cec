using System;
using System.Collections.Generic;

namespace Ellavan.O365.ExchangeAuditDataModel
{
    /// <summary>
    /// Specifies the reasons for changes.
    /// </summary>
     [Serializable]
     public class Subject
    {
		public const string SystemInitiator = "system";
		public const string Unknown = "unknown";
		/// <summary>
		/// Starts empty, not null; the setter maps null to "system", so Initiator is never null.
		/// </summary>
		private string initiator = string.Empty;
		private DateTime modificationTime;
		/// <summary>
		/// Starts empty; the setter maps null to "unknown", so Equals and GetHashCode can rely on a
		/// non-null value.
		/// </summary>
		private string originatingServer = string.Empty;
		private long logonId;
		private List<NetworkInfo> networkInfo;
		private Guid membershipId;

		public Subject()
        {

        }

        /// <summary>
        /// Unique ID of the account that initiated a change.
        /// </summary>
        public string Initiator
        {
			get { return this.initiator; }
			// A null initiator is recorded as the system account, so IsSystem returns true for it.
			set { this.initiator = value ?? SystemInitiator; }
        }

        /// <summary>
        /// Change time.
        /// </summary>
        public DateTime ModificationTime
        {
			get { return this.modificationTime; }
			set { this.modificationTime = value; }
        }

        /// <summary>
        /// Server that processed the change.
        /// </summary>
        public string OriginatingServer
        {
			get { return this.originatingServer; }
			set { this.originatingServer = value ?? Unknown; }
        }

        /// <summary>
        /// A generated unique ID of the logon session in which a user account was authenticated.
        /// </summary>
        public long LogonId
        {
			get { return this.logonId; }
			set { this.logonId = value; }
        }
        /// <summary>
        /// A list of information about a computer on the network.
        /// </summary> 
        public IList<NetworkInfo> NetworkInfo
        {
			get
			{
				// Lazily created, so the list is never null to callers.
				if (this.networkInfo == null)
				{
					this.networkInfo = new List<NetworkInfo>();
				}
				return this.networkInfo;
			}
        }

        public Guid MembershipId
        {
			get { return this.membershipId; }
			set { this.membershipId = value; }
        }

        /// <summary>
        /// Same Initiator and server as a Subject whose setters were given null.
        /// </summary>
        public static Subject CreateSystemSubject()
        {
            return new Subject
            {
                Initiator = SystemInitiator,
                OriginatingServer = Subject.Unknown
            };
        }

        public bool IsSystem()
        {
            // Case-insensitive, so "System" also counts; an empty initiator is not system.
            return this.initiator != null && this.initiator.Equals(SystemInitiator, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            Subject compared = obj as Subject;
			if (compared == null)
			{
				return false;
			}
			return Equals(compared);
        }

        /// <summary>
        /// Only Initiator, ModificationTime and OriginatingServer count; LogonId, NetworkInfo and
        /// MembershipId are ignored. Throws on a null argument.
        /// </summary>
        public bool Equals(Subject subject)
        {
            // ModificationTime is compared with ==, which uses ticks only, so the same instant in
            // different DateTimeKind values still matches.
            return this.Initiator.Equals(subject.Initiator, StringComparison.OrdinalIgnoreCase)
                && this.ModificationTime == subject.ModificationTime
                && this.OriginatingServer.Equals(subject.OriginatingServer, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            // Names are lowercased to agree with the case-insensitive comparison in Equals.
            return this.Initiator.ToLower().GetHashCode()
                ^ this.ModificationTime.GetHashCode() 
                ^ this.OriginatingServer.ToLower().GetHashCode();
        }

        public override string ToString()
        {
            return $"[{nameof(Initiator)}: {this.Initiator}, {nameof(ModificationTime)}: {this.ModificationTime}, {nameof(OriginatingServer)}: {this.OriginatingServer}]";
        }
    }

    /// <summary>
    /// The enumeration is used to specify change action.
    /// </summary>
    public enum ActionType
    {
        /// <summary>
        /// Not determined.
        /// </summary>
        None,
        /// <summary>
        /// Object was added.
        /// </summary>
        Added,
        /// <summary>
        /// Object was removed.
        /// </summary>
        Removed,
        /// <summary>
        /// Object was modified.
        /// </summary>
        Modified,
        /// <summary>
        /// Object was read.
        /// </summary>
        Read = 7,
        /// <summary>
        /// Object was moved.
        /// </summary>
        Moved = 10,
        /// <summary>
        /// Object was copied.
        /// </summary>
        Copied = 20,
        /// <summary>
        /// Object was sent.
        /// </summary>
        Sent = 21
    }


    /// <summary>
    /// The enumeration is used to specify value type of <see cref="ChangeDetail"/>
    /// </summary>
    public enum DetailValueType
    {
        /// <summary>
        /// Single valued
        /// </summary>
        SingleValued,
        /// <summary>
        /// Multi valued
        /// </summary>
        MultiValued,
        /// <summary>
        /// Property name only is filled.
        /// </summary>
        PropertyNameOnly,
        /// <summary>
        /// Value type not known; the detail is kept even with an empty value.
        /// </summary>
        Unknown,
        /// <summary>
        /// The values of a collection property are collected into one detail.
        /// </summary>
        CollectPropertyValue,
        /// <summary>
        /// Plain value, not changed by conversion.
        /// </summary>
        NoChanges,
        /// <summary>
        /// The value is the unique id of an entry.
        /// </summary>
        EntryPropertyUid,
        /// <summary>
        /// The value is a localizable string.
        /// </summary>
        LocalizableString,
        /// <summary>
        /// The detail is a SACL change (114's node converter writes it as its own node type).
        /// </summary>
        Sacl,
        /// <summary>
        /// The detail holds raw (binary) data.
        /// </summary>
        RawData,
        /// <summary>
        /// The detail holds a plain old and new value (a folder moved or copied).
        /// </summary>
        Value
    }
}
