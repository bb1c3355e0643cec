using Ellavan.Spa.Common.Sit.Collect;
using Ellavan.Spa.Common.Sit.Config;

namespace Ellavan.O365.Spa.Sit.Container {
	/// <summary>
	/// Types of data collector that the container can run
	/// </summary>
	public enum ItemCollectorType {
		/// <summary>
		/// Unknown = 0 is the default, so an unset collector type never reads as Sit.
		/// </summary>
		Unknown = 0,

		/// <summary>
		/// Periodically collects all Tenant configurations each of which has Sit or SitTeams or SitSecret type
		/// and stores them in a Sit snapshot on a given schedule (current, daily, weekly, monthly).
		/// Then the AIC reads this snapshot.
		/// </summary>
		Sit,

		/// <summary>
		/// Collects Microsoft Graph API usage statistics for all MS Teams Tenant configurations that have SitTeams or SitSecret type.
		/// The usage statistics is saved in local CSV files and then uploaded to the target remote folders by SPO data uploader.
		/// </summary>
		Statistics,

		/// <summary>
		/// Periodically collects all Tenant configurations each of which has Aic type and stores them
		/// in an AIC snapshot on a given schedule (current, daily, weekly, monthly). Then the AIC reads this snapshot.
		/// </summary>
		Aic,
	}
}
