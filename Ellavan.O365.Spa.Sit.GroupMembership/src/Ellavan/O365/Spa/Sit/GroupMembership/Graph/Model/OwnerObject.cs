/*
 * Principal addressed at the relative path "owners", with no fields beyond those in
 * PrincipalObject.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.Sit.GroupMembership.Graph.Model {
  [DataContract]
  public class OwnerObject: PrincipalObject {
    public override String RelativePath {
      get {
        return "owners";
      }
    }
  }
}
