/*
 * Group principal at "groups" that adds the security-enabled flag and the mail address.
 * ProvisionedGroupObject uses the same path with a different set of fields.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.Sit.GroupMembership.Graph.Model {
  [DataContract]
  public class GroupObject: PrincipalObject {
    public override String RelativePath {
      get {
        return "groups";
      }
    }

    [DataMember(Name = "securityEnabled")]
    public bool SecurityEnabled { get; protected set; }
    
    [DataMember(Name = "mail")]
    public String Mail { get; protected set; }
  }
}
