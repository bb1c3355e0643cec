/*
 * Base metadata that the connect and install code reads: the application type, display name,
 * permissions, and the authorization and requirement lists that subclasses fill through the
 * protected fields. The defaults describe a web app with no delegated permissions and empty
 * sign-on and unique URIs.
 */
using System.Collections.Generic;
using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureApi.GraphApi;
using Ellavan.Common.AzureApi.Resources;
using Ellavan.Common.MicrosoftGraph;

namespace Ellavan.Common.AzureApiHelper.AzureADConnectionFactory
{
    public abstract class ApplicationMetadata : IApplicationMetadata, IAzureApplicationCreationSource
    {
        protected readonly AzureApplicationType Type;
        protected readonly ApiEndpointPermissions Permissions;

        /// <summary>
        /// The lists are returned by reference, so callers see whatever subclasses have added to
        /// them.
        /// </summary>
        protected readonly List<IApplicationAuthorizationManager> AuthorizationManagers =
            new List<IApplicationAuthorizationManager>();

        protected readonly List<IApplicationRequirementVerifier> RequirementManagers = new List<IApplicationRequirementVerifier>();

        protected ApplicationMetadata(AzureApplicationType type, ApiEndpointPermissions permissions)
        {
            Type = type;
            Permissions = permissions;
        }

        public virtual ApplicationType GetApplicationType()
        {
            return ApplicationType.Web;
        }

        public virtual IEnumerable<IApplicationAuthorizationManager> GetAuthorizationManagers()
        {
            return AuthorizationManagers;
        }
        public virtual string GetDisplayName()
        {
            return Resource.AzureMfaApplicationName;
        }
        /// <summary>
        /// Derived from the Type and Permissions given to the constructor; ApplicationFactory calls
        /// this twice when a check fails, so it should return the same list each time.
        /// </summary>
        public virtual List<KeyValuePair<string, string>> GetRequiredApplicationPermissions()
        {
            return AzureApplicationMetadataHelper.GetRequiredApplicationPermissions(Type, Permissions);
        }

        public virtual List<KeyValuePair<string, string>> GetRequiredDelegatedPermissions()
        {
            return new List<KeyValuePair<string, string>>();
        }

        public virtual IEnumerable<IApplicationRequirementVerifier> GetRequirementManagers()
        {
            return RequirementManagers;
        }

        public virtual string GetSignOnOrl()
        {
            return string.Empty;
        }

        public virtual string GetUniqueUri()
        {
            // ApplicationFactory logs this value and passes the metadata to the installer's search
            // by URI before it installs.
            return string.Empty;
        }
    }
}
