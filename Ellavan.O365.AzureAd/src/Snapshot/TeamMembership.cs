/*
 * Carries only a team's member list on top of AzureAdObject; the list starts empty and is replaced
 * whole through its setter.
 */
namespace Ellavan.O365.AzureAd.Snapshot
{
	public class TeamMembership : AzureAdObject
	{
		private System.Collections.Generic.List<ConversationMember> members = new System.Collections.Generic.List<ConversationMember>();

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
	}
}
