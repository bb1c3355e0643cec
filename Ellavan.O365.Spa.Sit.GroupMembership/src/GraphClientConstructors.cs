// Constructors of the Graph clients that their callers use (TeamSearcher, SiteFieldsRequest,
// MsGraphConnectionProvider) and that are missing from the tree: each hands the connection, the
// Graph address (GraphConnectionBase's "tenant", given to CreateConnection) and the trace to its base.
using Common.Logging;
using Ellavan.O365.Spa.AzureApi;

internal abstract partial class GraphDirectoryClient
{
    protected GraphDirectoryClient(ICloudConnection source, string tenant, ILog trace) : base(source, tenant, trace)
    {
    }
}

internal sealed partial class GraphListClient
{
    public GraphListClient(ICloudConnection source, string tenant, ILog trace) : base(source, tenant, trace)
    {
    }
}

internal sealed partial class GraphConnectionProvider
{
    public GraphConnectionProvider(ICloudConnection source, string tenant, ILog trace) : base(source, tenant, trace)
    {
    }
}

sealed partial class GraphObjectsClient
{
    public GraphObjectsClient(ICloudConnection source, string tenant, ILog trace) : base(source, tenant, trace)
    {
    }
}
