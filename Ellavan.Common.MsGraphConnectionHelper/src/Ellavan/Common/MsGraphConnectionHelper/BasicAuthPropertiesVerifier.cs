/*
 * Makes sure an app registration, looked up by appId, is set up as a public client. It must exist,
 * must have a public client section whose redirect URIs include the required one, and must have
 * isFallbackPublicClient set to true. Missing parts are created in place on the fetched object.
 * The application is written back through the Graph objects API only when at least one change was
 * made.
 */
using Ellavan.Common.AzureApi;
using System;
using Ellavan.Common.MicrosoftGraph;

using MsGraphDataModel = Ellavan.Common.MicrosoftGraph.MsGraphDataModel;

namespace Ellavan.Common.MsGraphConnectionHelper
{
    public class BasicAuthPropertiesVerifier : IApplicationRequirementVerifier
    {
        public BasicAuthPropertiesVerifier(string requiredRedirectUri)
        {
            this.RedirectUri = requiredRedirectUri;
        }

        public string RedirectUri { get; private set; }

        public void Verify(IGraphApiConnection connection, string appId)
        {
            var gotApp = MsGraphApplicationHelper.GetApplication(connection, appId);
            if (gotApp == null)
            {
                System.Diagnostics.Trace.TraceWarning("Could not find application object");
                // A missing registration stops verification with an exception; no registration is
                // created.
                throw new Exception(MessageCatalog.CouldNotFindAppRegistration());
            }
            CheckBasicAuthProperties(connection, gotApp, RedirectUri);
        }

        private void CheckBasicAuthProperties(IGraphApiConnection connection, MsGraphDataModel.MsGraphApplication gotApp, string required)
        {
            var mustUpdate = false;

            var publicClient = gotApp.publicClient;
            if (gotApp.publicClient == null)
            {
                mustUpdate = true;
                publicClient = new MsGraphDataModel.MsGraphPublicClientApplication();
                gotApp.publicClient = publicClient;
            }

            var redirectUris = publicClient.RedirectUris;
            if (redirectUris == null)
            {
                mustUpdate = true;
                redirectUris = new System.Collections.Generic.List<string>();
                publicClient.RedirectUris = redirectUris;
            }

            // List.Contains compares strings ordinally, so a URI that differs only in case or by a
            // trailing slash is added as a new entry.
            if (!redirectUris.Contains(required))
            {
                mustUpdate = true;
                redirectUris.Add(required);
            }

            // A null flag is treated the same as false and is set to true.
            if (!gotApp.isFallbackPublicClient.HasValue || !gotApp.isFallbackPublicClient.Value)
            {
                mustUpdate = true;
                gotApp.isFallbackPublicClient = true;
            }

            if (mustUpdate)
            {
                new MsGraphObjectsApi<MsGraphDataModel.MsGraphApplication>().Update(connection, gotApp);
                // After a write the call blocks for 30 seconds before returning; when nothing
                // changed, no request is sent and there is no delay.
                System.Threading.Thread.Sleep(30000);
            }
        }
    }
}
