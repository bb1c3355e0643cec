/*
 * Describes a delegated-permission application for the app creation flow. Display name, sign-on
 * URL and unique URI come from an inner source chosen by application type, while both permission
 * lists are decided here.
 */
using System.Collections.Generic;
using Ellavan.Common.AzureApi.GraphApi;

namespace Ellavan.Common.AzureApiHelper.AzureADConnectionFactory
{
    public class AzureDelegatedAppCreationSource : IAzureApplicationCreationSource
    {
        private readonly AzureApplicationType type;
        private readonly IAzureApplicationCreationSource source;

        public AzureDelegatedAppCreationSource(AzureApplicationType type)
        {
            this.type = type;
            // Teams gets the Teams collector source, and every other type falls back to the AD
            // collector source.
            if (type == AzureApplicationType.Teams)
                source = new TeamsCollectorCreationSource();
            else
                source = new Ellavan.Common.AzureAPIHelper.AzureADConnectionFactory.ADCollectorCreationSource();
        }

        public string GetDisplayName()
        {
            return source.GetDisplayName();
        }

        public List<KeyValuePair<string, string>> GetRequiredApplicationPermissions()
        {
            // A delegated app requests no application permissions, so each call returns a new
            // empty list.
            return new List<KeyValuePair<string, string>>();
        }

        public List<KeyValuePair<string, string>> GetRequiredDelegatedPermissions()
        {
            // Delegated permissions depend on the stored type, not on the inner source.
            return CollectorApplicationPermissionModeller.GetRequiredDelegatedPermissions(type);
        }

        public string GetSignOnOrl()
        {
            return source.GetSignOnOrl();
        }

        public string GetUniqueUri()
        {
            return source.GetUniqueUri();
        }       
    }
}
