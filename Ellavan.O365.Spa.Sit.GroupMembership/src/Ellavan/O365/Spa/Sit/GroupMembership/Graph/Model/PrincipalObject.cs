/*
 * Abstract base for the group, member, owner and role models. It holds the display name, the
 * on-premises sync flag and the on-premises security identifier that all four deserialize.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.Sit.GroupMembership.Graph.Model {
  [DataContract]
  public abstract class PrincipalObject: SuperGraphObject {
    [DataMember(Name = "displayName")]
    public String DisplayName { get; protected set; }
    
    [DataMember(Name = "onPremisesSyncEnabled")]
    public bool OnPremisesSyncEnabled { get; protected set; }
    
    [DataMember(Name = "onPremisesSecurityIdentifier")]
    public String OnPremisesSecurityIdentifier { get; protected set; }
  }
}
