// Written from its caller (ApplicationFactory's installer table): the web-application counterpart
// of NativeApplicationInstaller (037).
using Ellavan.Common.AzureApi.GraphApi;
using Ellavan.Common.AzureApi.GraphApi.Helpers;
using Ellavan.Common.AzureApi.GraphAPI.Models;

namespace Ellavan.Common.AzureApiHelper.AzureADConnectionFactory
{
    public class WebApplicationInstaller : BaseApplicationInstaller
    {
        /// <summary>Looks for a web (not native) application with the metadata's display name.</summary>
        public override Application SearchAppByUri(GraphApiConnection connection, IApplicationMetadata appData)
        {
            return ApplicationHelper.GetFirstOrDefaultApplication(connection, appData.GetDisplayName(), false);
        }

        protected override Application CreateApplication(IApplicationMetadata crtSource)
        {
            return new Application(crtSource.GetDisplayName(), false, crtSource.GetUniqueUri());
        }
    }
}
