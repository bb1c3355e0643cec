/*
 * Starts and completes a list-items request for site field objects through a Graph list client
 * built from the connection, server URL and log.
 */
using Common.Logging;
using Ellavan.O365.Spa.AzureApi;
using Ellavan.O365.Spa.Sit.GroupMembership.Graph;
using System;

internal sealed class SiteFieldsRequest
{
    private readonly GraphListClient server;

    public SiteFieldsRequest(ICloudConnection connection, string serverUrl, ILog log)
    {
        server = new GraphListClient(connection, serverUrl, log);
    }

    public IAsyncResult BeginGetSiteFields(string absoluteUrl, AsyncCallback cb, Object state)
    {
        // The host and path of the URL go to the request; a relative or malformed string makes the
        // Uri constructor throw.
        Uri url = new Uri(absoluteUrl);
        return server.BeginListItems<SiteFieldsObject>(url.Host, url.AbsolutePath, StringResources.ResolveString(236892065), cb, state);
    }

    public void EndGetSiteFields(IAsyncResult result)
    {
        server.EndListItems<SiteFieldsObject>(result);
    }
}
