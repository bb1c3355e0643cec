using Ellavan.Common.AzureApi.GraphAPI.Models;
using Ellavan.Common.AzureApi.GraphApi.Helpers;
using System;

namespace Ellavan.Common.AzureApi.GraphApi
{
    /// <summary>
    /// Operations with native app
    /// </summary>
    public class NativeApplicationInstaller : BaseApplicationInstaller
    {
        /// <summary>
        /// Search application by Uri
        /// </summary>
        /// <param name="connection">Connection to directory</param>
        /// <param name="appData">Metadata for application</param>
        /// <returns>Application</returns>
        public override Application SearchAppByUri(GraphApiConnection connection, IApplicationMetadata appData)
        {
            // Only native applications are searched for here, so a matching non-native
            // registration is not returned as the existing app.
            return this.SearchNativeAppByUri(connection, appData);
        }

        private Application SearchNativeAppByUri(GraphApiConnection connection, IApplicationMetadata appData)
        {
            // The flag is true only when the metadata declares a native type, and it is passed on
            // as the native filter for the lookup.
            var nativeApps = appData.GetApplicationType() == ApplicationType.Native;

            return ApplicationHelper.GetFirstOrDefaultApplication(connection, appData.GetDisplayName(), nativeApps);
        }

        /// <summary>
        /// Create application
        /// </summary>
        /// <param name="crtSource">Metadata for application</param>
        /// <returns>Application</returns>
        protected override Application CreateApplication(IApplicationMetadata crtSource)
        {
            // The boolean argument marks the new application as native; the display name and
            // unique URI come from the same metadata used by the search.
            var application = new Application(crtSource.GetDisplayName(), true, crtSource.GetUniqueUri());

            return application;
        }
    }
}
