/*
 * Group model read at the same "groups" path as GroupObject but with its own fields. These are
 * display name, mail, and two string collections: group types and resource provisioning options.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.Sit.GroupMembership.Graph.Model {
  [DataContract]
  public class ProvisionedGroupObject: SuperGraphObject {
    public override String RelativePath {
      get {
        return "groups";
      }
    }

    [DataMember(Name = "displayName")]
    public String DisplayName { get; protected set; }
    
    [DataMember(Name = "mail")]
    public String Mail { get; protected set; }

    [DataMember(Name = "groupTypes")]
    public ICollection<String> GroupTypes { get; protected set; }
    
    [DataMember(Name = "resourceProvisioningOptions")]
    public ICollection<String> ResourceProvisioningOptions { get; protected set; }
  }
}
