/*
 * Supplies the registration details for a Teams application. The same custom-scheme URI serves as
 * both the unique URI and the sign-on URL. Permissions are not listed here but looked up for the
 * Teams type from AzureApplicationPermissions and AzureApplicationRoles.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.AzureApi.GraphApi;

namespace Ellavan.Common.AzureApiHelper
{
	/// <summary>
	/// Information about our registered application
	/// </summary>
	public class TeamsCollectorCreationSource : IAzureApplicationCreationSource
	{
		private Guid _teamsAppId = new Guid(@"86d5a1bb-87c6-47be-9a54-81f5d1383047");
		private static readonly string UniqueUri = @"Ellavan://86d5a1bb-87c6-47be-9a54-81f5d1383047";
		private static readonly string DisplayName = @"Ellavan Teams Administrator";

		public string GetUniqueUri()
		{
			return UniqueUri;
		}

		public string GetDisplayName()
		{
			return DisplayName;
		}

		public string GetSignOnOrl()
		{
			// Unlike the SharePoint source, no separate login URL is built; the sign-on URL is the
			// unique URI itself.
			return UniqueUri;
		}

		/// <summary>
		/// These are the permissions required to run our Teams Analyzer
		/// </summary>
		public List<KeyValuePair<string, string>> GetRequiredDelegatedPermissions()
		{
			return AzureApplicationPermissions.GetPermissions(AzureApplicationType.Teams);
		}

		public List<KeyValuePair<string, string>> GetRequiredApplicationPermissions()
		{
			return AzureApplicationRoles.GetRoles(AzureApplicationType.Teams, null);
		}
	}
}
