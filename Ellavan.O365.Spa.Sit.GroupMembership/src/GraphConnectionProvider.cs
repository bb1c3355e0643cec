/*
 * Gives the directory client a Graph API connection that wraps the given cloud connection.
 */
using Ellavan.O365.Spa.AzureApi;
using Ellavan.O365.Spa.AzureApi.GraphApi;

internal sealed partial class GraphConnectionProvider : GraphDirectoryClient
{
    protected override IGraphApiConnection CreateConnection(ICloudConnection connection) => new GraphApiConnection(connection);
}
