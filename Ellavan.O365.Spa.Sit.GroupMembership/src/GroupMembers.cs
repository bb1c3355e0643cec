/*
 * Wraps Microsoft Graph directory access for group-membership work. A base class builds the Graph
 * connection, logger and objects helper at construction, and the clients issue Begin/End
 * asynchronous requests for provisioned groups and SharePoint sites. The paged query classes
 * choose which listing call each page fetch uses, and PrincipalInfoMapper turns the returned Graph
 * principals into PrincipalInfo records classified by object type. Each Begin call must be paired
 * with its End call on the same client, passing the IAsyncResult it returned; the site lookup also
 * needs the same path in both.
 */
using Common.Logging;
using Ellavan.O365.Spa.AzureApi;
using Ellavan.O365.Spa.AzureApi.GraphApi;
using Ellavan.O365.Spa.AzureApi.GraphApi.Helpers;
using Ellavan.O365.Spa.Sit.GroupMembership;
using Ellavan.O365.Spa.Sit.GroupMembership.Graph.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

#region class GraphConnectionBase
/// <summary>
/// Base class for API workers.
/// </summary>
abstract class GraphConnectionBase
{
    /// <summary>
    /// Set once in the constructor from the subclass's CreateConnection; every request and abort in
    /// the derived clients goes through it.
    /// </summary>
    protected IGraphApiConnection Connection;
    protected ILog Logger;
    protected GraphObjectsHelper ObjectsHelper;

    ///<summary>Should return GraphAPI Connection object.</summary>
    protected abstract IGraphApiConnection CreateConnection(ICloudConnection source);

    /// <summary>
    /// Create a new object instance.
    /// </summary>
    /// <param name="source">Connection object.</param>
    /// <param name="tenant">Name passed on to create the connection instance.</param>
    public GraphConnectionBase(ICloudConnection source, string tenant, ILog trace)
    {
        // Tenant is assigned before CreateConnection runs because the overrides shown build their
        // MsGraphApiConnection from this.Tenant; swapping these lines would hand them null. The
        // override runs before any derived constructor body, so it cannot rely on fields set
        // there.
        Tenant = tenant;
        Connection = CreateConnection(source);
        Logger = trace;
        ObjectsHelper = new GraphObjectsHelper(trace);
    }

    protected readonly string Tenant;
}
#endregion

#region class PrincipalInfoMapper
internal sealed class PrincipalInfoMapper
{
    #region static method ToPrincipalInfo(SuperPrincipalObject)
    public static PrincipalInfo ToPrincipalInfo(SuperPrincipalObject graphPrincipal)
    {
        // Object-type names are compared against the fallback formatter's text for each
        // ObjectKind; a type matching none keeps the Unknown claim and principal types and a null
        // IsGroupClaim.
        INameFormatter formatter = ResolverRegistry.Fallback;
        PrincipalInfo result = new PrincipalInfo()
        {
            DisplayName = graphPrincipal.DisplayName,
            AadObjectId = graphPrincipal.MsGraphObjectId,
            Mail = graphPrincipal.Mail,
            GroupClaimType = GroupClaimType.Unknown,
            IdentityPrincipalType = IdentityPrincipalType.Unknown,
            IsGroupClaim = default(bool?),
            IsExternalIdentity = default(bool?)
        };
        OnPremiseAdInfo op;
        string objectType = graphPrincipal.MsGraphObjectType;
        if (objectType == formatter.FormatName(ObjectKind.Group))
        {
            result.IsGroupClaim = true;
            result.GroupClaimType = GroupClaimType.Group;
            result.IsSecurityGroupClaim = graphPrincipal.SecurityEnabled;
            // GroupTypes is checked for literal markers, so a group listing both DynamicMembership
            // and Unified is flagged as both dynamic and Office 365.
            result.IsDynamicGroup = graphPrincipal.GroupTypes.Contains("DynamicMembership");
            result.IsOffice365Group = graphPrincipal.GroupTypes.Contains("Unified");
            result.IsExternalIdentity = false;
        }
        else if (objectType == formatter.FormatName(ObjectKind.DirectoryRole))
        {
            result.IsGroupClaim = true;
            result.GroupClaimType = GroupClaimType.Role;
            result.IsExternalIdentity = false;
            result.RoleTemplateId = graphPrincipal.RoleTemplateId;
        }
        else if (objectType == formatter.FormatName(ObjectKind.User))
        {
            result.IsGroupClaim = false;
            result.LogonName = graphPrincipal.LogonName;
            // IsExternalIdentity stays null when UserType is missing or empty; otherwise only the
            // exact value Guest makes it true, and Member or any other value gives false.
            if (!string.IsNullOrEmpty(graphPrincipal.UserType))
            {
                result.IsExternalIdentity = (graphPrincipal.UserType == "Guest");
            }

            result.IdentityPrincipalType = IdentityPrincipalType.User;
        }
        else if (objectType == formatter.FormatName(ObjectKind.ServicePrincipal))
        {
            // Service principals, devices and contacts set only the principal type, leaving
            // IsGroupClaim and IsExternalIdentity null.
            result.IdentityPrincipalType = IdentityPrincipalType.Service;
        }
        else if (objectType == formatter.FormatName(ObjectKind.Device))
        {
            result.IdentityPrincipalType = IdentityPrincipalType.Device;
        }
        else if (objectType == formatter.FormatName(ObjectKind.OrgContact))
        {
            result.IdentityPrincipalType = IdentityPrincipalType.Contact;
        }
        // The on-premises details are always gathered but kept only when OnPremisesSyncEnabled has
        // a value, true or false; a null flag yields a null OnPremiseInfo even when domain, UPN or
        // SID are filled.
        op = new OnPremiseAdInfo
        {
            DomainName = graphPrincipal.OnPremisesDomainName,
            Upn = graphPrincipal.OnPremisesUserPrincipalName,
            Sid = graphPrincipal.OnPremisesSecurityIdentifier
        };
        if (graphPrincipal.OnPremisesSyncEnabled != null)
        {
            result.OnPremiseInfo = op;
        }
        else
        {
            result.OnPremiseInfo = null;
        }

        return result;
    }
    #endregion
    #region static method ToUserPrincipalInfo(UserObject)
    /// <summary>
    /// Users fetched as UserObject go through PrincipalMapper.FromUserObject instead of the type
    /// checks above.
    /// </summary>
    public static PrincipalInfo ToUserPrincipalInfo(UserObject graphPrincipal) => PrincipalMapper.FromUserObject(graphPrincipal);
    #endregion
} // class PrincipalInfoMapper
#endregion

#region class GraphObjectsClient : GraphConnectionBase
sealed partial class GraphObjectsClient : GraphConnectionBase
{
    #region constructor
    /// <summary>
    /// The tenant argument is the literal text GraphObjectsClient produced by nameof, so this
    /// client's connection is created with that name rather than a caller-supplied tenant.
    /// </summary>
    public GraphObjectsClient(ICloudConnection source, ILog trace) : base(source, nameof(GraphObjectsClient), trace)
    {
    }
    #endregion
    #region method CreateConnection
    protected override IGraphApiConnection CreateConnection(ICloudConnection source) => new MsGraphApiConnection(source, this.Tenant);
    #endregion
    #region method BeginGetAllProvisionedGroups
    public IAsyncResult BeginGetAllProvisionedGroups(AsyncCallback callback, object state)
    {
        // The query asks for security-enabled groups synced from an on-premises directory, up to
        // 999 per page, returning only the listed properties. EndGetAllProvisionedGroups must
        // receive the result returned here.
        return this.ObjectsHelper.BeginGetAllPages<ProvisionedGroupObject>(this.Connection, "/groups?$top=999&$select=id,displayName,onPremisesDomainName,onPremisesNetBiosName,onPremisesSyncEnabled,onPremisesSecurityIdentifier,mail,proxyAddresses&$filter=securityEnabled eq true and onPremisesSyncEnabled eq true", callback, state);
    }
    #endregion
    #region method EndGetAllProvisionedGroups
    public IEnumerable<ProvisionedGroupObject> EndGetAllProvisionedGroups(IAsyncResult asyncResult)
    {
        return GraphObjectsHelper.EndGetAllPages<ProvisionedGroupObject>(this.Connection, asyncResult);
    }
    #endregion
    #region Helpers
    /// <summary>
    /// The filter keeps only root site collections whose webUrl equals the path. Single quotes are
    /// doubled to fit an OData string literal, so a path ending in O'Hara is sent as O''Hara.
    /// </summary>
    private static string MakePathSpoSite(string absolutePath) => string.Format("/sites/?$filter=siteCollection/root ne null and webUrl eq '{0}'&$select=webUrl,id ", absolutePath?.Replace("'", "''"));
    #endregion
    #region GetSite
    public IAsyncResult BeginGetSite(string sPath, AsyncCallback callback, object state) => GraphObjectsHelper.BeginGet(this.Connection, MakePathSpoSite(sPath), callback, state);
    /// <summary>
    /// The query is rebuilt from sPath, so this must receive the same path that was passed to
    /// BeginGetSite.
    /// </summary>
    public SpoSiteObject EndGetSite(string sPath, IAsyncResult asyncResult) => this.ObjectsHelper.EndGet<SpoSiteObject>(this.Connection, MakePathSpoSite(sPath), asyncResult);
    #endregion
    #region method AbortRequest
    /// <summary>
    /// Aborts remote requests associated with <paramref name="asyncResult"/>.
    /// </summary>
    public void AbortRequest(IAsyncResult asyncResult)
    {
        GraphObjectsHelper.Abort(this.Connection, asyncResult);
    }
    #endregion
    #region method AbortPendingRequest
    /// <summary>
    /// Aborts remote requests associated with <paramref name="asyncResult"/>.
    /// </summary>
    public void AbortPendingRequest(IAsyncResult asyncResult)
    {
        // Performs the same call as AbortRequest.
        GraphObjectsHelper.Abort(this.Connection, asyncResult);
    }
    #endregion
} // class GraphObjectsClient : GraphConnectionBase
#endregion

#region class MsGraphConnectionProvider : GraphDirectoryClient
sealed class MsGraphConnectionProvider : GraphDirectoryClient
{
    #region constructor
    public MsGraphConnectionProvider(ICloudConnection source, string tenant, ILog trace) : base(source, tenant, trace)
    {
    }
    #endregion
    #region method CreateConnection
    /// <summary>
    /// Supplies the MsGraphApiConnection stored by the base constructor, built with the tenant
    /// given to this constructor.
    /// </summary>
    protected override IGraphApiConnection CreateConnection(ICloudConnection source) => new MsGraphApiConnection(source, this.Tenant);
    #endregion
}
#endregion

#region class FlaggedPrincipalQuery : AsyncPagedOperation
sealed class FlaggedPrincipalQuery : AsyncPagedOperation
{
    #region data
    /// <summary>
    /// Chooses member listing over principal listing for every page; only the constructor sets it,
    /// so the choice is fixed for the query's life.
    /// </summary>
    private bool enabled;
    #endregion
    #region constructor
    public FlaggedPrincipalQuery(GraphDirectoryClient source, string scope, bool enabled, int pageSize) : base(source, scope, pageSize)
    {
        SetEnabled(enabled);
    }
    #endregion
    #region MethodSet
    #region method IsEnabled
    public bool IsEnabled()
    {
        return this.enabled;
    }
    #endregion
    #region method SetEnabled
    protected void SetEnabled(bool value)
    {
        this.enabled = value;
    }
    #endregion
    #region method BeginFetch
    protected override IAsyncResult BeginFetch(AsyncCallback cb, object state)
    {
        // Because the class is sealed and SetEnabled is called only from the constructor, EndFetch
        // takes the same branch as BeginFetch for any given result.
        return (IsEnabled()) ? this.source.BeginListSuperPrincipalMembers(GetScope(), cb, state) : this.source.BeginListSuperPrincipalPages(GetScope(), cb, state);
    }
    #endregion
    #region method EndFetch
    protected override ICollection<SuperPrincipalObject> EndFetch(IAsyncResult fromCb)
    {
        // Results are copied into a new List so the base class receives an ICollection regardless
        // of the sequence type the End call returns.
        return (IsEnabled())
            ? new List<SuperPrincipalObject>(this.source.EndListSuperPrincipalMembers(fromCb))
            : new List<SuperPrincipalObject>(this.source.EndListSuperPrincipals(fromCb));
    }
    #endregion
    #endregion
}
#endregion

#region class PrincipalQuery : AsyncPagedOperation
sealed class PrincipalQuery : AsyncPagedOperation
{
    #region constructor
    public PrincipalQuery(GraphDirectoryClient source, string scope, int pageSize) : base(source, scope, pageSize)
    {
    }
    #endregion
    #region MethodSet
    #region method BeginFetch
    protected override IAsyncResult BeginFetch(AsyncCallback cb, object state)
    {
        // Each page fetch passes the scope string given to the constructor as the argument to the
        // listing call.
        return this.source.BeginListSuperPrincipalsById(GetScope(), cb, state);
    }
    #endregion
    #region method EndFetch
    protected override ICollection<SuperPrincipalObject> EndFetch(IAsyncResult fromCb)
    {
        // The returned sequence is copied into a new List for the base class's ICollection
        // contract.
        return new List<SuperPrincipalObject>(this.source.EndListSuperPrincipalPages(fromCb));
    }
    #endregion
    #endregion
}
#endregion
