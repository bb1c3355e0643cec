/*
 * Subject records who made a change (initiator, originating server, modification time, logon and
 * membership ids) and the workstations involved, as a list of NetworkInfo entries. Its setters
 * replace a null initiator or server with "unknown". Equality uses only initiator, server and
 * time, and the hash lowercases the same strings to match. NetworkInfo compares by workstation and
 * MAC. LogonProperty holds a name, display name and value. TimeWrittenInfo holds two timestamps
 * written as XML elements.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Ellavan.O365.AzureAdAuditDataModel {
	[Serializable]
	public class Subject {
		public const string SystemInitiator = "system";
		public const string Unknown = "unknown";
		/// <summary>
		/// Both strings start empty, not null, and the setters turn null into Unknown, so Equals,
		/// GetHashCode and ToLower can call into them without a null check.
		/// </summary>
		string initiator = String.Empty;
		string originatingServer = String.Empty;
		/// <summary>
		/// Stays null until the NetworkInfo getter first reads it, which creates an empty list, so
		/// callers always get a list to add to.
		/// </summary>
		List<NetworkInfo> networkInfo;

		DateTime modificationTime;
		long logonId;
		Guid membershipId;

		public Subject() {
		}

		public string Initiator {
			get { return initiator; }
			// Only null is replaced; an empty string is kept as is, which IsSystem then treats as
			// the system initiator.
			set { initiator = value ?? Unknown; }
		}

		public DateTime ModificationTime {
			get { return modificationTime; }
			set { modificationTime = value; }
		}

		public string OriginatingServer {
			get { return originatingServer; }
			set { originatingServer = value ?? Unknown; }
		}

		public long LogonId {
			get { return logonId; }
			set { logonId = value; }
		}

		public IList<NetworkInfo> NetworkInfo {
			get {
				if(networkInfo == null)
					networkInfo = new List<NetworkInfo>();
				return networkInfo;
			}
		}

		public Guid MembershipId {
			get { return membershipId; }
			set { membershipId = value; }
		}

		public static Subject CreateSystemSubject() {
			return new Subject
			{
				Initiator = SystemInitiator,
				OriginatingServer = Unknown
			};
		}

		/// <summary>
		/// An empty initiator counts as system; any other value counts only if it matches "system"
		/// ignoring case, so "SYSTEM" does and "unknown" does not.
		/// </summary>
		public bool IsSystem() {
			if(!String.IsNullOrEmpty(initiator))
				return initiator.Equals(SystemInitiator, StringComparison.OrdinalIgnoreCase);
			return true;
		}

		public override bool Equals(object obj) {
			Subject subject = obj as Subject;
			if (subject == null) return false;
			return Equals(subject);
		}

		/// <summary>
		/// LogonId, MembershipId and NetworkInfo are not compared, so two subjects with the same
		/// initiator, time and server are equal even if those differ.
		/// </summary>
		public bool Equals(Subject subject) {
			if (Initiator.Equals(subject.Initiator, StringComparison.OrdinalIgnoreCase) &&
				ModificationTime == subject.ModificationTime)
				return OriginatingServer.Equals(subject.OriginatingServer, StringComparison.OrdinalIgnoreCase);
			return false;
		}

		public override int GetHashCode() {
			// Lowercasing matches the case-insensitive comparisons in Equals, so "Admin" and
			// "admin" give the same hash.
			return Initiator.ToLower().GetHashCode() ^
				ModificationTime.GetHashCode() ^
				OriginatingServer.ToLower().GetHashCode();
		}

		public override string ToString() {
			string logStr = string.Format("Initiator=\"{0}\", ModificationTime=\"{1}\", OriginatingServer=\"{2}\"",
				Initiator, ModificationTime, OriginatingServer);
			return logStr;
		}

		/// <summary>
		/// Copies the properties of the Subject class to the destination.
		/// This copy command is targetted for only the properties of the Subject class and not any extra derived properties.
		/// </summary>
		/// <param name="destination">The destination object to member-wise copy this to.</param>
		public void CopyTo(Subject destination) {
			CopyTo(this, destination);
		}

		/// <summary>
		/// Static method that copies the properties from the source subject object to the targeted destination subject object.
		/// This copy command is targetted for only the properties of the Subject class and not any extra derived properties.
		/// </summary>
		/// <param name="source"> The origin object to member-wise copy from.</param>
		/// <param name="destination">The destination object to member-wise copy to.</param>
		public static void CopyTo(Subject source, Subject destination) {
			destination.Initiator = source.Initiator;
			destination.LogonId = source.LogonId;
			destination.MembershipId = source.MembershipId;
			destination.ModificationTime = source.ModificationTime;
			destination.OriginatingServer = source.OriginatingServer;

			// Appends to whatever the destination list already holds and adds the same NetworkInfo
			// instances, so a later edit to an entry shows in both subjects.
			foreach (var n in source.NetworkInfo) {
				destination.NetworkInfo.Add(n);
			}
		}
	} //Subject

	[Serializable]
    public class NetworkInfo
    {
        string workstation;
        string mac;
        DateTime logon;
        DateTime logoff;

        public NetworkInfo() {
			Workstation = string.Empty;
			MAC = string.Empty;
        }

        public string Workstation {
			get { return workstation; }
			set { workstation = value; }
        }

        public string MAC {
			get { return mac; }
			set { mac = value; }
        }

        public DateTime Logon {
			get { return logon; }
			set { logon = value; }
        }

        public DateTime Logoff {
			get { return logoff; }
			set { logoff = value; }
        }

        public bool IsEmpty() {
			// True only when both Workstation and MAC are null or empty; Workstation "unknown"
			// with MAC "" is not empty.
			return !(string.IsNullOrEmpty(Workstation) == false || string.IsNullOrEmpty(MAC) == false);
        }

        public override bool Equals(object obj) {
			NetworkInfo networkInfo = obj as NetworkInfo;
			if (networkInfo == null) return false;
			return Equals(networkInfo);
        }

        /// <summary>
        /// Logon and Logoff times are ignored, so the same workstation and MAC seen at different
        /// times compare equal.
        /// </summary>
        public bool Equals(NetworkInfo networkInfo) {
			if (Workstation.Equals(networkInfo.Workstation, StringComparison.OrdinalIgnoreCase))
				return MAC.Equals(networkInfo.MAC, StringComparison.OrdinalIgnoreCase);
			return false;
        }

        public override int GetHashCode() {
			return Workstation.ToLower().GetHashCode() ^ MAC.ToLower().GetHashCode();
        }

        public override string ToString() {
			var logStr = string.Format("Workstation=\"{0}\", MAC=\"{1}\", Logon=\"{2}\", Logoff=\"{3}\"",
				Workstation, MAC, Logon, Logoff);
			return logStr;
        }

        /// <summary>
        /// MAC stays empty from the constructor; the workstation name alone keeps the result from
        /// being IsEmpty.
        /// </summary>
        public static NetworkInfo CreateUnknownNetworkInfo() {
			return new NetworkInfo
			{
				Workstation = Subject.Unknown
			};
        }
    }

    [Serializable]
	public class LogonProperty
	{
        string name;
        string friendlyName;
        string value;

        public string IntName {
			get { return name; }
			set { name = value; }
        }

        public string DisplayName {
			get { return friendlyName; }
			set { friendlyName = value; }
        }

        public string Value {
			get { return value; }
			set { this.value = value; }
        }
    }

    [Serializable]
    public class TimeWrittenInfo
    {
        DateTime timeWrittenStart;
        DateTime timeWritten;

        [XmlElement]
		public DateTime TimeWrittenStart {
			get { return timeWrittenStart; }
			set { timeWrittenStart = value; }
        }

        [XmlElement]
		public DateTime TimeWritten {
			get { return timeWritten; }
			set { timeWritten = value; }
        }
    }
}
