/*
 * Exposes string sets of excluded web applications, site collections and item locations, string
 * sets of included web applications, site collections and sharing link content types, and a list
 * of request modes.
 */
using Ellavan.Spa.Common.Core.Configurations;
using System.Collections.Generic;

namespace Ellavan.Spa.Common.Sit.Config.External
{
	public interface IExternalSettings
	{
		HashSet<string> GetExcludedWebApplications();

		HashSet<string> GetExcludedSiteCollections();

		HashSet<string> GetExcludedItemLocations();

		HashSet<string> GetIncludedWebApplications();

		HashSet<string> GetIncludedSiteCollections();

		HashSet<string> GetIncludedSharingLinkContentTypes();

		List<ScRequestMode> GetScRequestModeSet();
	}
}
