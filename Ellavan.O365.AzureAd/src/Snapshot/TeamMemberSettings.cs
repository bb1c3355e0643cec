/*
 * Holds six member permission flags for a team, covering channels, private channels, apps, tabs
 * and connectors. Each is a plain bool that starts false and is stored without any checks.
 */
namespace Ellavan.O365.AzureAd.Snapshot
{
	public class TeamMemberSettings
	{
		/// <summary>
		/// These channel flags share names with those in TeamGuestSettings but are separate values,
		/// so setting one here leaves the guest settings unchanged.
		/// </summary>
		private bool allowCreateUpdateChannels;

		private bool allowCreatePrivateChannels;

		private bool allowDeleteChannels;

		private bool allowAddRemoveApps;

		private bool allowCreateUpdateRemoveTabs;

		private bool allowCreateUpdateRemoveConnectors;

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

		public bool AllowCreatePrivateChannels
		{
			get
			{
				return this.allowCreatePrivateChannels;
			}
			set
			{
				this.allowCreatePrivateChannels = value;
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

		public bool AllowAddRemoveApps
		{
			get
			{
				return this.allowAddRemoveApps;
			}
			set
			{
				this.allowAddRemoveApps = value;
			}
		}

		public bool AllowCreateUpdateRemoveTabs
		{
			get
			{
				return this.allowCreateUpdateRemoveTabs;
			}
			set
			{
				this.allowCreateUpdateRemoveTabs = value;
			}
		}

		public bool AllowCreateUpdateRemoveConnectors
		{
			get
			{
				return this.allowCreateUpdateRemoveConnectors;
			}
			set
			{
				this.allowCreateUpdateRemoveConnectors = value;
			}
		}
	}
}
