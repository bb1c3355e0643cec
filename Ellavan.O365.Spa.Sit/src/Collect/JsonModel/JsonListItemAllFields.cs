/*
 * Carries only the permission part of an item's fields: whether the item has its own role
 * assignments and, when present, the assignments themselves, each bound by property name.
 */
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.Sit.Collect.JsonModel
{
  [DataContract]
  internal class JsonListItemAllFields : JsonIdentityObject
  {
    private bool hasUniqueRoleAssignments;
    [DataMember]
    public bool HasUniqueRoleAssignments
    {
      get
      {
        return hasUniqueRoleAssignments;
      }
      set
      {
        hasUniqueRoleAssignments = value;
      }
    }
    private JsonCollection<JsonRoleAssignment> roleAssignments;
    [DataMember]
    public JsonCollection<JsonRoleAssignment> RoleAssignments
    {
      get
      {
        return roleAssignments;
      }
      set
      {
        roleAssignments = value;
      }
    }
  }
}
