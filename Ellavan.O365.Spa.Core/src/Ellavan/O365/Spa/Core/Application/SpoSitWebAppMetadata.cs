/*
 * Describes one web application registration for the Azure API layer. It holds a display name and
 * an app id, and each is replaced by the current product's default when null or empty. It also
 * holds the delegated Graph permissions it requests and one authorization manager built from the
 * given certificates. Everything is fixed in the constructor, where the Teams and SIT flags choose
 * which permission entries are added, and the getters just hand back the stored values.
 */
namespace Ellavan.O365.Spa.Core.Application
{
    using Ellavan.Common.AzureApi;
    using Ellavan.Common.AzureApi.GraphApi;
    using System.Collections.Generic;
    using System.Linq;

    public class SpoSitWebAppMetadata : IApplicationMetadata, IAzureApplicationCreationSource
    {
        /// <summary>
        /// Field initializers run before the constructor body, so both defaults are looked up on
        /// every construction, even when the caller supplies its own name and id.
        /// </summary>
        private readonly string mDefaultAppId = ProductLabelSet.GetForCurrentProduct().GetQuaternaryLabel().GetAppId();
        private readonly string mDefaultAppName = ProductLabelSet.GetForCurrentProduct().GetQuaternaryLabel().GetAppName();
        private readonly string mAppId;
        private readonly string mAppName;
        private readonly List<KeyValuePair<string, string>> mRequiredDelegatedPermissions = new List<KeyValuePair<string, string>>();
        private readonly List<KeyValuePair<string, string>> mRequiredApplicationPermissions = new List<KeyValuePair<string, string>>();
        private readonly List<IApplicationAuthorizationManager> mAppAuthManagers = new List<IApplicationAuthorizationManager>();
        private readonly List<global::Ellavan.Common.AzureApi.CloudAuthentification.ICertificate> mCertificates;
        private readonly bool mIsTeamsIncluded;
        private readonly bool mIsSit;

        public SpoSitWebAppMetadata(string appName, string appId, List<global::Ellavan.Common.AzureApi.CloudAuthentification.ICertificate> certificates, bool isTeams, bool isSit)
        {
            if (string.IsNullOrEmpty(appName))
            {
                mAppName = mDefaultAppName;
            }
            else
            {
                mAppName = appName;
            }
            if (string.IsNullOrEmpty(appId))
            {
                mAppId = mDefaultAppId;
            }
            else
            {
                mAppId = appId;
            }
            mIsTeamsIncluded = isTeams;
            // The flags must be stored before the permission list is built, since
            // AddRequiredDelegatedPermissionsFromApi reads them; called earlier, neither optional
            // entry would ever be added.
            mIsSit = isSit;
            AddRequiredDelegatedPermissionsFromApi();
            mCertificates = certificates;
            // A null certificates list makes Select throw ArgumentNullException here.
            mAppAuthManagers.Add(new ApplicationAuthorizationManager(certificates.Select(x => x.CertificateInfo).ToList()));
        }

        /// <summary>
        /// Each entry pairs a permission name with its description. AuditLog.Read.All is always
        /// added, so with isSit true and isTeams false, for example, the list holds two entries.
        /// </summary>
        private void AddRequiredDelegatedPermissionsFromApi()
        {
            mRequiredDelegatedPermissions.Add(new KeyValuePair<string, string>("AuditLog.Read.All", "Read audit log data"));
            if (mIsSit)
            {
                mRequiredDelegatedPermissions.Add(new KeyValuePair<string, string>("SecurityEvents.Read.All", "Read your organization's security events"));
            }
            if (mIsTeamsIncluded)
            {
                mRequiredDelegatedPermissions.Add(new KeyValuePair<string, string>("Channel.ReadBasic.All", "Read the names and descriptions of channels"));
            }
        }

        public ApplicationType GetApplicationType()
        {
            return ApplicationType.WebApp;
        }

        public IEnumerable<IApplicationAuthorizationManager> GetAuthorizationManagers()
        {
            return mAppAuthManagers;
        }

        public string GetDisplayName()
        {
            return mAppName;
        }

        /// <summary>
        /// Hands out the list built by AddRequiredDelegatedPermissionsFromApi itself, not a copy,
        /// so a caller's changes persist across later calls.
        /// </summary>
        public List<KeyValuePair<string, string>> GetRequiredApplicationPermissions()
        {
            return mRequiredDelegatedPermissions;
        }

        public List<KeyValuePair<string, string>> GetRequiredDelegatedPermissions()
        {
            return mRequiredApplicationPermissions;
        }

        public string GetSignOnOrl()
        {
            return "https://" + mAppId;
        }

        public string GetUniqueUri()
        {
            return "api://" + mAppId;
        }
    }
}
