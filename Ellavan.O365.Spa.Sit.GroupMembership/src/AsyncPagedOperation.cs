/*
 * Runs one asynchronous page fetch of principal objects as a Begin/End pair, leaving the fetch
 * itself to subclasses. Begin clears the more-data flag before it delegates. A later Begin then
 * returns an empty result unless the flag was set again. End recognises that empty result, closes
 * it and returns an empty array. Abort passes the result to the directory client.
 */
using System;
using System.Collections.Generic;
using Ellavan.O365.Spa.Sit.GroupMembership.Graph.Model;
using Ellavan.Common.SitLib.AsyncUtil;

internal abstract class AsyncPagedOperation : IAsyncObject<ICollection<SuperPrincipalObject>>
{
    protected GraphDirectoryClient source;
    private readonly string prefix;
    private bool dataStored = true;

    public AsyncPagedOperation(GraphDirectoryClient gateway, string type, int lists)
    {
        source = gateway;
        prefix = type;
    }

    public string GetScope()       => prefix;
    public bool   MoreDataAvailable => dataStored;

    protected void SetHasMoreData(bool dataStored)
    {
        this.dataStored = dataStored;
    }

    public IAsyncResult Begin(AsyncCallback cb, Object state)
    {
        if (!MoreDataAvailable) return new EmptyAsyncResult(cb, state);

        // Cleared before fetching, so the next Begin starts a fetch only after
        // SetHasMoreData(true) is called again.
        SetHasMoreData(false);
        return BeginFetch(cb, state);
    }

    public ICollection<SuperPrincipalObject> End(IAsyncResult result)
    {
        if (result == null) throw new ArgumentNullException(StringResources.ResolveString(236890197));

        EmptyAsyncResult empty = result as EmptyAsyncResult;
        if (empty != null)
        {
            empty.Close();
            return new SuperPrincipalObject [0];
        }

        return EndFetch(result);
    }

    protected abstract IAsyncResult BeginFetch(AsyncCallback cb, Object state);
    protected abstract ICollection<SuperPrincipalObject> EndFetch(IAsyncResult result);

    public void Abort(IAsyncResult result)
    {
        source.AbortRequest(result);
    }
}
