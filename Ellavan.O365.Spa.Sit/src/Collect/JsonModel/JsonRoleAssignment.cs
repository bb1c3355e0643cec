/*
 * Links one principal, identified by a 64-bit id, to the role definitions bound to it; a list
 * item's RoleAssignments collection is made of these.
 */
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.Sit.Collect.JsonModel
{
  [DataContract]
  internal class JsonRoleAssignment : JsonIdentityObject
  {
    private long principalId;
    [DataMember]
    public long PrincipalId
    {
      get
      {
        return principalId;
      }
      set
      {
        principalId = value;
      }
    }
    /// <summary>
    /// Null when the payload leaves the bindings out.
    /// </summary>
    private JsonCollection<JsonRoleDefinition> roleDefinitionBindings;
    [DataMember]
    public JsonCollection<JsonRoleDefinition> RoleDefinitionBindings
    {
      get
      {
        return roleDefinitionBindings;
      }
      set
      {
        roleDefinitionBindings = value;
      }
    }
  }
}
