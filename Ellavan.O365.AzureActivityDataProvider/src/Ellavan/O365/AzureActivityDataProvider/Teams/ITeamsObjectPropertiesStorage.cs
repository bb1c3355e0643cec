/*
 * Adds team lookups and existence checks, keyed by internal id, to object-properties storage.
 */
using Ellavan.O365.AzureAd.Snapshot;

namespace Ellavan.O365.AzureActivityDataProvider.Teams
{
	public interface ITeamsObjectPropertiesStorage : IObjectPropertiesStorage
	{
		IObjectPropertiesContext GetObjectProperties(string internalTeamId);

		bool Contains(string internalTeamId);
	}
}
