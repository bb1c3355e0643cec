/*
 * Checks that an existing Azure AD application, looked up by app id, has been granted every
 * required application permission, and throws AzureApplicationException if it has not. The
 * permissions are either passed in directly or derived from an AzureApplicationType and the
 * endpoint config's permission settings. Verify opens an Azure AD Graph 1.6 connection and loads
 * the application. For each pair it resolves the role permission id through the service principal,
 * then checks that id against the application. An unresolvable permission aborts at once, while
 * ungranted ones are collected and reported together.
 */
using System.Collections.Generic;
using Ellavan.Common.MicrosoftGraph;
using Ellavan.Common.AzureApi.GraphApi;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.Common;
using System.Linq;
using Ellavan.Common.AzureApi.Resources;
using Ellavan.Common.AzureApi.GraphApi.Helpers;
using System.Diagnostics;

namespace Ellavan.Common.AzureApiHelper
{
  public class AppPermissionRequirementVerifier : IApplicationRequirementVerifier
  {
    /// <summary>
    /// Key is the resource id and Value is the permission id, as the trace message in Verify shows.
    /// </summary>
    private readonly ICollection<KeyValuePair<string, string>> permissions;

    private readonly Ellavan.Common.AzureAd.ApiEndpointConfig apiEndpointConfig;

    public AppPermissionRequirementVerifier( ICollection<KeyValuePair<string, string>> permissions, Ellavan.Common.AzureAd.ApiEndpointConfig apiEndpointConfig )
    {
      this.permissions = permissions;
      this.apiEndpointConfig = apiEndpointConfig;
    }

    public AppPermissionRequirementVerifier( AzureApplicationType type, Ellavan.Common.AzureAd.ApiEndpointConfig apiEndpointConfig )
    {
      this.permissions = type.GetRequiredApplicationPermissions( apiEndpointConfig.Permissions );
      this.apiEndpointConfig = apiEndpointConfig;
    }

    public void Verify( IAuthenticatedClient client, string appId )
    {
      bool success = true;

      GraphApiConnection apiConnection = new GraphApiConnection( client, apiEndpointConfig, Ellavan.Common.AzureApi.Common.GraphApiVersion.AzureAdGraphV16 );

      var application = ApplicationHelper.GetByAppId( apiConnection, appId );

      var failureMessages = new List<string>();

      // A null collection skips all checks, so Verify returns without throwing.
      if( this.permissions != null )
      {
        foreach( var perm in permissions )
        {
          var permissionId = ServicePrincipalHelper.GetAppRolePermissionId( apiConnection, perm.Key, perm.Value );
          // An empty result means the pair cannot be resolved at all. This fails fast, before any
          // remaining pairs are checked.
          if( string.IsNullOrEmpty( permissionId ) )
          {
            var improperConfig = string.Format( AzureAPIResources.ServicePrincipalHasNoPermissionError, ServicePrincipalHelper.GetServicePrincipalName( perm.Key ), perm.Value );
            Trace.TraceError( $"Service principal does not exists. Resource id - { perm.Key }, permission id - { perm.Value }" );
            throw new AzureApplicationException( improperConfig );
          }

          bool eachSuccess = ApplicationHelper.CheckRequiredApplicationPermission( application, perm.Key, permissionId, true );

          if( !eachSuccess )
          {
            failureMessages.Add( $"{ ServicePrincipalHelper.GetServicePrincipalName( perm.Key ) } : { perm.Value }" );
          }
          // Once any check fails, success stays false, but the loop keeps going so every missing
          // grant is listed. For example, if two of three pairs are not granted, the message joins
          // both as "name : id, name : id".
          success &= eachSuccess;
        }
      }

      if( !success )
      {
        throw new AzureApplicationException( string.Format( AzureAPIResources.AzureApplicationLacksPermissionsError, appId, string.Join( ", ", failureMessages ) ) );
      }
    }
  }
}
