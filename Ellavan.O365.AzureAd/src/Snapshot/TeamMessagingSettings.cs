/*
 * Holds five messaging flags for a team: user edit, user delete, owner delete, team mentions and
 * channel mentions. All start false and are stored without any checks.
 */
namespace Ellavan.O365.AzureAd.Snapshot
{
	public class TeamMessagingSettings
	{
		private bool allowUserEditMessages;

		private bool allowUserDeleteMessages;

		/// <summary>
		/// Owner deletion is a separate flag from user deletion, so the two can differ.
		/// </summary>
		private bool allowOwnerDeleteMessages;

		/// <summary>
		/// Team mentions and channel mentions are switched independently.
		/// </summary>
		private bool allowTeamMentions;

		private bool allowChannelMentions;

		public bool AllowUserEditMessages
		{
			get
			{
				return this.allowUserEditMessages;
			}
			set
			{
				this.allowUserEditMessages = value;
			}
		}

		public bool AllowUserDeleteMessages
		{
			get
			{
				return this.allowUserDeleteMessages;
			}
			set
			{
				this.allowUserDeleteMessages = value;
			}
		}

		public bool AllowOwnerDeleteMessages
		{
			get
			{
				return this.allowOwnerDeleteMessages;
			}
			set
			{
				this.allowOwnerDeleteMessages = value;
			}
		}

		public bool AllowTeamMentions
		{
			get
			{
				return this.allowTeamMentions;
			}
			set
			{
				this.allowTeamMentions = value;
			}
		}

		public bool AllowChannelMentions
		{
			get
			{
				return this.allowChannelMentions;
			}
			set
			{
				this.allowChannelMentions = value;
			}
		}
	}
}
