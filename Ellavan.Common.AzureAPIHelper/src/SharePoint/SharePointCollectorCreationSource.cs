/*
 * Supplies the fixed registration details for a SharePoint application. The unique URI and the
 * sign-on URL are both built from one fixed GUID. It also provides a display name and the
 * Microsoft Graph permission names, with descriptions, that it requests as delegated and as
 * application permissions.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.AzureApi.GraphApi;

namespace Ellavan.Common.AzureApiHelper.SharePoint
{
    public class SharePointCollectorCreationSource : IAzureApplicationCreationSource
    {
        private readonly Guid _sharepointEssentialsAppId = new Guid(@"9c31d3c2-6735-47eb-b23b-d11cf842f6f9");

        public SharePointCollectorCreationSource()
        {
        }

        public string GetUniqueUri()
        {
            return @"Ellavan://" + _sharepointEssentialsAppId.ToString("D");
        }

        public string GetDisplayName()
        {
            return @"Ellavan SharePoint Administrator";
        }

        public string GetSignOnOrl()
        {
            return @"https://login.ellavan.local/" + _sharepointEssentialsAppId.ToString("D");
        }

        /// <summary>
        /// A new list is built on each call, so a caller can change it without affecting other
        /// callers. Only the delegated set includes Sites.Read.All.
        /// </summary>
        public List<KeyValuePair<string, string>> GetRequiredDelegatedPermissions()
        {
            return new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>(@"Sites.Read.All", @"Read all items in all site collections")
				, new KeyValuePair<string, string>(@"Directory.Read.All", @"Read directory data")
            };
        }

        public List<KeyValuePair<string, string>> GetRequiredApplicationPermissions()
        {
            return new List<KeyValuePair<string, string>>
            {
                 new KeyValuePair<string, string>(@"Directory.Read.All", @"Read directory data")
            };
        }
    }
}
