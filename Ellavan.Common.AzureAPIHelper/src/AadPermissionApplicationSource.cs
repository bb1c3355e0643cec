/*
 * Provides fixed metadata for registering an Azure application of the Permission type. The display
 * name comes from resources, and both URIs point at localhost and end in a fixed GUID. It asks for
 * no delegated permissions and two application permission pairs, and hands back whichever
 * authorization managers it was built with. The URI getters build their string on the first call
 * and cache it in a field, so later calls return the same instance.
 */
namespace Ellavan.Common.AzureApiHelper
{
  using System;
  using System.Collections.Generic;
  using Ellavan.Common.AzureApi.GraphApi;

  public class AadPermissionApplicationSource : IApplicationMetadata, IAzureApplicationCreationSource
  {
    private readonly Guid applicationGuid = new Guid("2390a58b-bbd5-4267-ae78-57cdfb6681be");

    /// <summary>
    /// Filled once in the constructor. With the parameterless constructor this list is empty.
    /// </summary>
    private readonly List<IApplicationAuthorizationManager> authorizationManagers;

    /// <summary>No authorization managers (050 checks the registration through its own verifiers).</summary>
    public AadPermissionApplicationSource() : this(new IApplicationAuthorizationManager[0])
    {
    }

    public AadPermissionApplicationSource(IEnumerable<IApplicationAuthorizationManager> managers)
    {
      // Enumerates the argument once into a new list, so later changes to the caller's sequence
      // are not seen here.
      authorizationManagers = new List<IApplicationAuthorizationManager>(managers);
    }

    private static readonly string ApplicationDisplayName = Resource.PermissionApplicationName;
    
    public string GetDisplayName()
    {
      return ApplicationDisplayName;
    }

    private string uniqueUri;

    public string GetUniqueUri()
    {
      return string.IsNullOrEmpty( uniqueUri ) ? ( uniqueUri = $"http://localhost/{ applicationGuid }" ) : uniqueUri;
    }

    private string signOnOrl;

    public string GetSignOnOrl()
    {
      return string.IsNullOrEmpty( signOnOrl ) ? ( signOnOrl = $"http://localhost/{ applicationGuid }" ) : signOnOrl;
    }

    public List<KeyValuePair<string, string>> GetRequiredDelegatedPermissions()
    {
      return new List<KeyValuePair<string, string>>();
    }

    public List<KeyValuePair<string, string>> GetRequiredApplicationPermissions()
    {
      // Each pair is a resource id (key) and a permission id (value), the same shape
      // AppPermissionRequirementVerifier consumes. A fresh list is built on every call.
      return new List<KeyValuePair<string, string>>()
      {
        new KeyValuePair<string, string>("00000003-0000-0000-c000-000000000000", "e1fe6dd8-ba31-4d61-89e7-88639da4683d"),
        new KeyValuePair<string, string>("00000002-0000-0000-c000-000000000000", "7ab1d382-f21e-4acd-a863-ba3e13f7da61")
      };
    }

    public ApplicationType GetApplicationType()
    {
      return ApplicationType.Permission;
    }

    public IEnumerable<IApplicationAuthorizationManager> GetAuthorizationManagers()
    {
      return authorizationManagers;
    }
  }
}
