/*
 * Builds the folder paths the manager reads and writes by joining a root with fixed segments taken
 * from ServiceKeys.Get. Five getters start from the resolver's base data path plus one shared
 * segment, then add a final segment of their own. The two local storage folders start instead from
 * the ShortTerm path, and the collect folder is the session folder with one more segment appended.
 * The remote session folder joins the root from remoteRootProvider with the same shared segment.
 * Nothing is cached: every call asks the resolver or provider again and combines afresh.
 */
using System;
using Ellavan.Common.DataPathResolver;
using Ellavan.Common.Sit.IO;
using Ellavan.Common.Sit.Manager;
using Ellavan.Common.Sit.Provider;

internal sealed class DataPathProvider : IPathProvider
{
    private readonly IDataPathResolver dataPathResolver;

    private readonly IProvider<string> remoteRootProvider;

    private readonly IPath path;

    public DataPathProvider(IDataPathResolver dataPathResolver, IProvider<string> remoteRootProvider, IPath path = null)
    {
        this.dataPathResolver = dataPathResolver ?? throw new ArgumentNullException(ServiceKeys.Get(325066050));
        this.remoteRootProvider = remoteRootProvider ?? throw new ArgumentNullException(ServiceKeys.Get(325066057));
        // When no IPath is given, joining goes through SystemPath.Instance, and a caller can pass
        // another IPath to change how segments are combined.
        this.path = path ?? SystemPath.Instance;
    }

    /// <summary>
    /// With base path B, the result is B joined with the shared segment and then the container
    /// segment; the next four getters differ only in that last segment.
    /// </summary>
    public string GetContainerDataPath()
    {
        return this.path.Combine(new string[]
        {
            this.dataPathResolver.GetBaseDataPath(),
            ServiceKeys.Get(325066164),
            ServiceKeys.Get(325066151)
        });
    }

    public string GetItemDataPath()
    {
        return this.path.Combine(new string[]
        {
            this.dataPathResolver.GetBaseDataPath(),
            ServiceKeys.Get(325066164),
            ServiceKeys.Get(325066139)
        });
    }

    public string GetOperationDataPath()
    {
        return this.path.Combine(new string[]
        {
            this.dataPathResolver.GetBaseDataPath(),
            ServiceKeys.Get(325066164),
            ServiceKeys.Get(325066122)
        });
    }

    public string GetStatusDataPath()
    {
        return this.path.Combine(new string[]
        {
            this.dataPathResolver.GetBaseDataPath(),
            ServiceKeys.Get(325066164),
            ServiceKeys.Get(325066238)
        });
    }

    public string GetOperationForcerDataPath()
    {
        return this.path.Combine(new string[]
        {
            this.dataPathResolver.GetBaseDataPath(),
            ServiceKeys.Get(325066164),
            ServiceKeys.Get(325066223)
        });
    }

    /// <summary>
    /// This must stay equal to the session folder below plus one trailing segment; changing a
    /// shared segment in only one method would split the two apart.
    /// </summary>
    public string GetLocalCollectStorageFolderPath()
    {
        return this.path.Combine(new string[]
        {
            this.dataPathResolver.ResolveDataPath(WellKnownDataPath.ShortTerm),
            ServiceKeys.Get(325066207),
            ServiceKeys.Get(325066186),
            ServiceKeys.Get(325065776)
        });
    }

    public string GetLocalSessionStorageFolderPath()
    {
        return this.path.Combine(new string[]
        {
            this.dataPathResolver.ResolveDataPath(WellKnownDataPath.ShortTerm),
            ServiceKeys.Get(325066207),
            ServiceKeys.Get(325066186)
        });
    }

    public string GetRemoteSessionStorageFolderPath()
    {
        // The remote root is fetched on every call, so a provider returning a new value changes
        // the result on the next call.
        return this.path.Combine(this.remoteRootProvider.Get(), ServiceKeys.Get(325066164));
    }
}
