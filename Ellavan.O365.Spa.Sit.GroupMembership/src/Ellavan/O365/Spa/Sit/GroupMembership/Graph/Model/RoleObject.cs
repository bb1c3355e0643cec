/*
 * Directory role principal at "directoryRoles" that adds the roleTemplateId field to the
 * PrincipalObject fields.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.Sit.GroupMembership.Graph.Model {
  [DataContract]
  internal sealed class RoleObject : PrincipalObject {
    public override String RelativePath {
      get {
        return "directoryRoles";
      }
    }
    
    [DataMember(Name = "roleTemplateId")]
    public String RoleTemplateId { get; protected set; }
  }
}
