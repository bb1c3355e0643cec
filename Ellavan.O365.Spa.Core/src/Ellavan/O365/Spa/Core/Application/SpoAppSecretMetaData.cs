/*
 * Describes a fixed application whose name and id always come from the current product's secondary
 * label; there is no constructor taking arguments. It reports ApplicationType.O365_optimized and
 * requires two application permission pairs and no delegated ones. Its sign-on and unique URIs
 * append that id to resource-string prefixes.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.AzureApi.GraphApi;

namespace Ellavan.O365.Spa.Core.Application
{
    public class SpoAppSecretMetaData : IApplicationMetadata, IAzureApplicationCreationSource
    {
        private readonly string Id = ProductLabelSet.GetForCurrentProduct().GetSecondaryLabel().GetAppId();
        private readonly string name = ProductLabelSet.GetForCurrentProduct().GetSecondaryLabel().GetAppName();

        public ApplicationType GetApplicationType()
        {
            return ApplicationType.O365_optimized;
        }

        public IEnumerable<IApplicationAuthorizationManager> GetAuthorizationManagers()
        {
            return Enumerable.Empty<IApplicationAuthorizationManager>();
        }

        public string GetDisplayName()
        {
            return name;
        }

        /// <summary>
        /// Each call returns a new list, so edits by a caller do not carry into the next call.
        /// </summary>
        public List<KeyValuePair<string, string>> GetRequiredApplicationPermissions()
        {
            return new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>(ResourceStrings.GetString(977382739), ResourceStrings.GetString(977382776)),
                new KeyValuePair<string, string>(ResourceStrings.GetString(977383103), ResourceStrings.GetString(977382708))
            };
        }

        public List<KeyValuePair<string, string>> GetRequiredDelegatedPermissions()
        {
            // Returns a new empty list, so callers get zero delegated permissions rather than
            // null.
            return new List<KeyValuePair<string, string>>();
        }

        public string GetSignOnOrl()
        {
            return ResourceStrings.GetString(977383140) + Id;
        }

        public string GetUniqueUri()
        {
            return ResourceStrings.GetString(977382997) + Id;
        }
    }
}
