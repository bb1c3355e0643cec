/*
 * Describes one application for creation through IAzureApplicationCreationSource, with a display
 * name and id chosen in the constructor and fixed permission lists. Null or empty arguments fall
 * back to the primary label's name and id, which the field initializers read before the
 * constructor body runs. The id is used without the StringPrefixHelper prefix the factories apply.
 * It is appended to resource-string prefixes to form the sign-on and unique URIs.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Logging;
using Ellavan.Common.AzureApi.GraphApi;

namespace Ellavan.O365.Spa.Core.Application
{
    public class SpoAppMetaData : IApplicationMetadata, IAzureApplicationCreationSource
    {
        private static readonly ILog Log = LogManager.GetCurrentClassLogger();
        private readonly string appIdDefault = ProductLabelSet.GetForCurrentProduct().GetPrimaryLabel().GetAppId();
        private readonly string appNameDefault = ProductLabelSet.GetForCurrentProduct().GetPrimaryLabel().GetAppName();
        private readonly string Id;
        private readonly string name;

        public SpoAppMetaData(string appName, string appId)
        {
            if (string.IsNullOrEmpty(appName))
                name = appNameDefault;
            else
                name = appName;

            if (string.IsNullOrEmpty(appId))
                Id = appIdDefault;
            else
                Id = appId;

            // The log records the arguments as passed, not the resolved values, so a defaulted
            // name or id shows up empty in the log.
            Log.Info(ResourceStrings.GetString(977383046) + appName + ResourceStrings.GetString(977383080) + appId);
        }

        public ApplicationType GetApplicationType()
        {
            return ApplicationType.O365;
        }

        public IEnumerable<IApplicationAuthorizationManager> GetAuthorizationManagers()
        {
            // No authorization managers are supplied; every call returns an empty sequence.
            return Enumerable.Empty<IApplicationAuthorizationManager>();
        }

        public string GetDisplayName()
        {
            return name;
        }

        public List<KeyValuePair<string, string>> GetRequiredApplicationPermissions()
        {
            // A new list is built per call, so callers can change the returned list without
            // affecting later calls.
            return new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>(ResourceStrings.GetString(977383103), ResourceStrings.GetString(977382708))
            };
        }

        public List<KeyValuePair<string, string>> GetRequiredDelegatedPermissions()
        {
            return new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>(ResourceStrings.GetString(977382739), ResourceStrings.GetString(977382776)),
                new KeyValuePair<string, string>(ResourceStrings.GetString(977383103), ResourceStrings.GetString(977382708)),
                new KeyValuePair<string, string>(ResourceStrings.GetString(977382800), ResourceStrings.GetString(977382845))
            };
        }

        public string GetSignOnOrl()
        {
            // With a null or empty appId, both URIs end with the primary label's id.
            return ResourceStrings.GetString(977383140) + Id;
        }

        public string GetUniqueUri()
        {
            return ResourceStrings.GetString(977382997) + Id;
        }
    }
}
