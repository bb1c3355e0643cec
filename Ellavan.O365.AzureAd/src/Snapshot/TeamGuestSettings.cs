/*
 * Holds two guest permission flags for a team's channels; both are false until set, and Team
 * creates one instance per team.
 */
namespace Ellavan.O365.AzureAd.Snapshot
{
	public class TeamGuestSettings
	{
		private bool allowCreateUpdateChannels;

		private bool allowDeleteChannels;

		public bool AllowCreateUpdateChannels
		{
			get
			{
				return this.allowCreateUpdateChannels;
			}
			set
			{
				this.allowCreateUpdateChannels = value;
			}
		}

		public bool AllowDeleteChannels
		{
			get
			{
				return this.allowDeleteChannels;
			}
			set
			{
				this.allowDeleteChannels = value;
			}
		}
	}
}
