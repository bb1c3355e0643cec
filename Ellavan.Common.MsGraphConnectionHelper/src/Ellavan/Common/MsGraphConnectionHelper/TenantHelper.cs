using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.GraphApi.Models.MsGraphDataModel;
using Ellavan.Common.MicrosoftGraph;
using System.Linq;

namespace Ellavan.Common.MsGraphConnectionHelper
{
#pragma warning disable S2436
	/// <summary>
	/// Both lookups expect at most one organization; SingleOrDefault throws if the tenant returns
	/// more than one.
	/// </summary>
	public static class TenantHelper
	{
		public static string GetTenantName(IGraphApiConnection connection)
		{
			// With no organization returned, SingleOrDefault yields null and the next call fails
			// on it.
			var organization = new MsGraphObjectsApi<MsGraphOrganization>()
				.GetAll(connection)
				.SingleOrDefault()
				.GetOrganizationDetails();

			return organization;
		}

		public static string GetTenantId(IGraphApiConnection connection)
		{
			var organization = new MsGraphObjectsApi<MsGraphOrganization>()
				.GetAll(connection)
				.SingleOrDefault()
				.ObjectId;

			return organization;
		}
	}
}
