/*
 * Builds Microsoft Graph queries for directory principals, users and group or directory-role
 * members, and runs them synchronously or as Begin/End asynchronous pairs over the inherited
 * Connection. Every query shares one $select clause, computed once from the DataMember names of
 * SuperPrincipalObject. The single-object Try methods pass their lookup through
 * PrincipalSearchWrapper, which turns a not-found error into a false return. The list methods
 * funnel into GetAllSuperPrincipalPages or BeginFetchAllPages/EndFetchAllPages, which fetch every
 * page of the result. An IAsyncResult from a Begin method should go to the matching End method, or
 * to AbortRequest or CancelRequest.
 */
using Ellavan.O365.Spa.AzureApi;
using Ellavan.O365.Spa.AzureApi.GraphApi;
using Ellavan.O365.Spa.AzureApi.GraphApi.Helpers;
using Ellavan.O365.Spa.Sit.GroupMembership.Graph.Model;
using Ellavan.Spa.Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;
using System.Web;

internal abstract partial class GraphDirectoryClient : GraphConnectionBase
{
    /// <summary>
    /// Built once when the type initializes and reused for user lookups too, so UserObject requests
    /// select the SuperPrincipalObject fields.
    /// </summary>
    private static readonly string GroupsDomainObjectSelect = BuildSelectClause(typeof(SuperPrincipalObject));

    internal static string BuildSelectClause(Type objectType)
    {
        string memberName;
        var memList = new List<string>();
        foreach (var availableMemberName in GetDataMemberNames(objectType))
        {
            memberName = availableMemberName;
            if (memberName[0] == '@')
            {
                continue;
            }

            memList.Add(memberName);
        }

        return string.Format(CultureInfo.InvariantCulture, "$select={0}", string.Join(",", memList.ToArray()));
    }

    public bool TryGetSuperPrincipal(string upn, CancellationToken cancellationToken, out SuperPrincipalObject principal)
    {
        var localUpn = upn;
        // The upn is passed as-is, while the user methods below URL-encode their id.
        return PrincipalSearchWrapper(() => ObjectsHelper.GetByObjectId<SuperPrincipalObject>(Connection, localUpn, GroupsDomainObjectSelect, cancellationToken), out principal);
    }

    public IAsyncResult BeginGetSuperPrincipal(string upn, AsyncCallback callback, object state)
    {
        return GraphObjectsHelper.BeginGetByObjectId<SuperPrincipalObject>(Connection, upn, GroupsDomainObjectSelect, callback, state);
    }

    public IAsyncResult BeginFetchSuperPrincipal(string upn, AsyncCallback callback, object state)
    {
        return GraphObjectsHelper.BeginGetByObjectId<SuperPrincipalObject>(Connection, upn, GroupsDomainObjectSelect, callback, state);
    }

    /// <summary>
    /// Returns false with a null principal when the service reports the object as not found; any
    /// other failure from ending the request is rethrown.
    /// </summary>
    public bool TryEndGetSuperPrincipal(string upn, IAsyncResult asyncResult, out SuperPrincipalObject principal)
    {
        var localUpn = upn;
        return PrincipalSearchWrapper(() => ObjectsHelper.EndGetByObjectId<SuperPrincipalObject>(Connection, localUpn, asyncResult), out principal);
    }

    public bool TryGetUser(string id, CancellationToken cancellationToken, out UserObject userObj)
    {
        var localUpn = id;
        // The id is URL-encoded before it goes into the request path, so reserved characters in it
        // are escaped.
        return PrincipalSearchWrapper(() => ObjectsHelper.GetByObjectId<UserObject>(Connection, HttpUtility.UrlEncode(localUpn), GroupsDomainObjectSelect, cancellationToken), out userObj);
    }

    public IAsyncResult BeginGetUser(string id, AsyncCallback callback, object state)
    {
        return GraphObjectsHelper.BeginGetByObjectId<UserObject>(Connection, HttpUtility.UrlEncode(id), GroupsDomainObjectSelect, callback, state);
    }

    public bool TryEndGetUser(string id, IAsyncResult asyncResult, out UserObject userObj)
    {
        var localId = id;
        return PrincipalSearchWrapper(() => ObjectsHelper.EndGetByObjectId<UserObject>(Connection, HttpUtility.UrlEncode(localId), asyncResult), out userObj);
    }

    /// <summary>
    /// For example, "groups/abc" becomes "groups/abc/members?$select=" followed by the shared field
    /// list.
    /// </summary>
    private static string AppendToMembers(string requestObject)
    {
        return requestObject + @"/members?" + GroupsDomainObjectSelect;
    }

    public IEnumerable<SuperPrincipalObject> ListSuperPrincipals(string id, CancellationToken cancellationToken)
    {
        return GetAllSuperPrincipalPages(AppendToMembers(string.Format(@"groups/{0}", id)), cancellationToken);
    }

    public IAsyncResult BeginListSuperPrincipalPages(string id, AsyncCallback callback, object asyncState)
    {
        return BeginFetchAllPages(AppendToMembers(string.Format(@"groups/{0}", id)), callback, asyncState);
    }

    public IEnumerable<SuperPrincipalObject> EndListSuperPrincipals(IAsyncResult asyncResult)
    {
        return EndFetchAllPages(asyncResult);
    }

    public IAsyncResult BeginListSuperPrincipalsById(string id, AsyncCallback callback, object asyncState)
    {
        return BeginFetchAllPages(AppendToMembers(string.Format(@"directoryRoles/{0}", id)), callback, asyncState);
    }

    public IEnumerable<SuperPrincipalObject> EndListSuperPrincipalPages(IAsyncResult asyncResult)
    {
        return EndFetchAllPages(asyncResult);
    }

    public IEnumerable<SuperPrincipalObject> ListSuperPrincipalMembers(string id, CancellationToken cancellationToken)
    {
        return GetAllSuperPrincipalPages(AppendToMembers(string.Format(StringResources.ResolveString(236891952), id)), cancellationToken);
    }

    public IAsyncResult BeginListSuperPrincipalMembers(string id, AsyncCallback callback, object asyncState)
    {
        return BeginFetchAllPages(AppendToMembers(string.Format(StringResources.ResolveString(236891952), id)), callback, asyncState);
    }

    public IEnumerable<SuperPrincipalObject> EndListSuperPrincipalMembers(IAsyncResult asyncResult)
    {
        return EndFetchAllPages(asyncResult);
    }

    /// <summary>
    /// Returns the items of every page for the query, not only the first page.
    /// </summary>
    public IEnumerable<SuperPrincipalObject> GetAllSuperPrincipalPages(string query, CancellationToken cancellationToken)
    {
        return ObjectsHelper.GetAllPages<SuperPrincipalObject>(Connection, query, cancellationToken);
    }

    public IAsyncResult BeginFetchAllPages(string query, AsyncCallback callback, object asyncState)
    {
        return ObjectsHelper.BeginGetAllPages<SuperPrincipalObject>(Connection, query, callback, asyncState);
    }

    public IEnumerable<SuperPrincipalObject> EndFetchAllPages(IAsyncResult asyncResult)
    {
        return GraphObjectsHelper.EndGetAllPages<SuperPrincipalObject>(Connection, asyncResult);
    }

    public void AbortRequest(IAsyncResult asyncResult)
    {
        GraphObjectsHelper.Abort(Connection, asyncResult);
    }

    /// <summary>
    /// Does the same as AbortRequest.
    /// </summary>
    public void CancelRequest(IAsyncResult asyncResult)
    {
        GraphObjectsHelper.Abort(Connection, asyncResult);
    }

    /// <summary>
    /// Runs f and returns true with its value. If f throws a resource-not-found error, it returns
    /// false and result is default(T). Every other exception is rethrown with its stack trace kept.
    /// Callers therefore need no try/catch for a missing object.
    /// </summary>
    private static bool PrincipalSearchWrapper<T>(Func<T> f, out T result)
    {
        try
        {
            result = f();
        }
        catch (Exception e)
        {
            result = default(T);
            if (HttpStatusCodeHandler.CheckResourceNotFoundError(e))
            {
                return false;
            }

            throw;
        }

        return true;
    }

    /// <summary>
    /// Reads public and non-public instance members, ignores inherited attributes, and adds one
    /// entry per DataMember attribute, in the order reflection returns the members.
    /// </summary>
    protected static ICollection<string> GetDataMemberNames(Type t)
    {
        var list = new List<string>();
        foreach (var memberInfo in t.GetMembers(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic))
        {
            foreach (var customAttribute in memberInfo.GetCustomAttributes(typeof(DataMemberAttribute), false))
            {
                list.Add(((DataMemberAttribute)customAttribute).Name);
            }
        }

        return list;
    }
}
