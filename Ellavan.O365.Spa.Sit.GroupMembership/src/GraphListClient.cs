/*
 * Reads list items through a connection created as an MsGraphApiConnection for the current Tenant.
 * It builds a request path with an optional expansion and a $select of the requested fields, then
 * fetches every page asynchronously.
 */
using System;
using System.Collections.Generic;
using Ellavan.O365.Spa.AzureApi;
using Ellavan.O365.Spa.AzureApi.GraphApi;
using Ellavan.O365.Spa.AzureApi.GraphApi.Helpers;
using Ellavan.O365.Spa.Sit.GroupMembership.Graph;

internal sealed partial class GraphListClient : GraphConnectionBase
{
    protected override IGraphApiConnection CreateConnection(ICloudConnection cc)
    {
        return new MsGraphApiConnection(cc, Tenant);
    }

    private static string AppendParameters(string requestObject, string exprands, string fields)
    {
        // An expansion that is empty, or made only of slashes, takes the branch that has no
        // expansion segment.
        if (string.IsNullOrEmpty(exprands) || exprands.TrimEnd('/') == string.Empty)
        {
            return StringResources.ResolveString(236890599) + requestObject + StringResources.ResolveString(236890408) + fields + ")";
        }

        // Trailing slashes are trimmed before the $select is nested; for example, exprands
        // "expand=fields/" with fields "a,b" gives "?expand=fields($select=a,b)".
        return StringResources.ResolveString(236890599) + requestObject + "?" + exprands.TrimEnd('/') + "($select=" + fields + ")";
    }

    public IAsyncResult BeginListItems<T>(string id, string exprands, string fields, AsyncCallback callback, object asyncState)
    {
        return ObjectsHelper.BeginGetAllPages<ListItemObject<T>>(Connection, AppendParameters(id, exprands, fields), callback, asyncState);
    }

    public IEnumerable<ListItemObject<T>> EndListItems<T>(IAsyncResult asyncResult)
    {
        return GraphObjectsHelper.EndGetAllPages<ListItemObject<T>>(Connection, asyncResult);
    }

    public void AbortListItems<T>(IAsyncResult asyncResult)
    {
        // Aborts without using the Connection, unlike EndListItems.
        GraphObjectsHelper.AbortGetAllPages<ListItemObject<T>>(asyncResult);
    }
}
