/*
 * Holds a team's settings as plain get/set properties on top of AzureAdObject. The three settings
 * objects and the member and owner lists start as empty instances, so a new Team returns no null
 * for them unless a caller assigns null.
 */
using Ellavan.AzureAd.Snapshot;

namespace Ellavan.O365.AzureAd.Snapshot
{
	public class Team : AzureAdObject
	{
		private string displayName;

		private string description;

		private string visibility;

		/// <summary>
		/// InternalId is stored apart from the ObjectId that TeamGroupConverter sets on a Team.
		/// </summary>
		private string internalId;

		private bool isArchived;

		private bool isMembershipLimitedToOwners;

		/// <summary>
		/// Each settings object is created together with the Team, so a caller can set a flag such
		/// as GuestSettings.AllowDeleteChannels without creating the object first.
		/// </summary>
		private TeamGuestSettings guestSettings = new TeamGuestSettings();

		private TeamMemberSettings memberSettings = new TeamMemberSettings();

		private TeamMessagingSettings messagingSettings = new TeamMessagingSettings();

		/// <summary>
		/// Members and owners are kept in separate lists. A setter replaces the whole list, and a
		/// getter returns the live list, so adding to it changes this Team directly.
		/// </summary>
		private System.Collections.Generic.List<ConversationMember> members = new System.Collections.Generic.List<ConversationMember>();

		private System.Collections.Generic.List<ConversationMember> owners = new System.Collections.Generic.List<ConversationMember>();

		public string DisplayName
		{
			get
			{
				return this.displayName;
			}
			set
			{
				this.displayName = value;
			}
		}

		public string Description
		{
			get
			{
				return this.description;
			}
			set
			{
				this.description = value;
			}
		}

		public string Visibility
		{
			get
			{
				return this.visibility;
			}
			set
			{
				this.visibility = value;
			}
		}

		public string InternalId
		{
			get
			{
				return this.internalId;
			}
			set
			{
				this.internalId = value;
			}
		}

		public bool IsArchived
		{
			get
			{
				return this.isArchived;
			}
			set
			{
				this.isArchived = value;
			}
		}

		public bool IsMembershipLimitedToOwners
		{
			get
			{
				return this.isMembershipLimitedToOwners;
			}
			set
			{
				this.isMembershipLimitedToOwners = value;
			}
		}

		public TeamGuestSettings GuestSettings
		{
			get
			{
				return this.guestSettings;
			}
			set
			{
				this.guestSettings = value;
			}
		}

		public TeamMemberSettings MemberSettings
		{
			get
			{
				return this.memberSettings;
			}
			set
			{
				this.memberSettings = value;
			}
		}

		public TeamMessagingSettings MessagingSettings
		{
			get
			{
				return this.messagingSettings;
			}
			set
			{
				this.messagingSettings = value;
			}
		}

		public System.Collections.Generic.List<ConversationMember> Members
		{
			get
			{
				return this.members;
			}
			set
			{
				this.members = value;
			}
		}

		public System.Collections.Generic.List<ConversationMember> Owners
		{
			get
			{
				return this.owners;
			}
			set
			{
				this.owners = value;
			}
		}
	}
}
