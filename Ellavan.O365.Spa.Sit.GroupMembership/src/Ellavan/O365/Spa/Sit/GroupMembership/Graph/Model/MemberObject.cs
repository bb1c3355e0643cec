/*
 * Principal addressed at the relative path "members", with no fields beyond those in
 * PrincipalObject.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.Sit.GroupMembership.Graph.Model {
  [DataContract]
  public class MemberObject: PrincipalObject {
    public override String RelativePath {
      get {
        return "members";
      }
    }
  }
}
