/*
 * Data contract pairing a resource application id with the list of ResourceAccess entries
 * requested from it; Application keeps these in requiredResourceAccess.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ellavan.Common.AzureApi.GraphAPI.Models {
  /// <summary>
  /// Schema of a RequiredResourceAccess object in AzureAD
  /// </summary>
  [DataContract]
  public class RequiredResourceAccess {
    private string _resourceAppId;
    private List<ResourceAccess> _resourceAccess;

    [DataMember(IsRequired = false)]
    public string resourceAppId {
      get { return _resourceAppId; }
      set { _resourceAppId = value; }
    }

    [DataMember(IsRequired = false)]
    public List<ResourceAccess> resourceAccess {
      // No constructor creates this list, so it stays null until it is assigned or read from data.
      get { return _resourceAccess; }
      set { _resourceAccess = value; }
    }
  }
}
