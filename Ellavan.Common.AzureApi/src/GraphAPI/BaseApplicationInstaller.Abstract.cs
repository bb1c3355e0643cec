// Written from its callers: the half of BaseApplicationInstaller that each installer fills in
// (InstallAndUpdate calls both; NativeApplicationInstaller overrides both).
using Application = Ellavan.Common.AzureApi.GraphAPI.Models.Application;

namespace Ellavan.Common.AzureApi.GraphApi
{
    public abstract partial class BaseApplicationInstaller
    {
        /// <summary>
        /// Finds the installed application by the metadata's unique URI; null when there is none.
        /// </summary>
        public abstract Application SearchAppByUri(GraphApiConnection connection, IApplicationMetadata appData);

        /// <summary>
        /// Builds a new, not yet created application object from the metadata.
        /// </summary>
        protected abstract Application CreateApplication(IApplicationMetadata crtSource);
    }
}
