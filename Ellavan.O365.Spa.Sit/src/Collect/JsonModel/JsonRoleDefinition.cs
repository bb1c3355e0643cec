/*
 * Describes one permission level as a flat set of values read from JSON. Its permission bits are
 * held in a nested JsonBasePermissions object, and the rest are plain strings, flags and 64-bit
 * numbers.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.Sit.Collect.JsonModel
{
  [DataContract]
  internal class JsonRoleDefinition : JsonIdentityObject
  {
    private JsonBasePermissions basePermissions;
    [DataMember]
    public JsonBasePermissions BasePermissions
    {
      get
      {
        return basePermissions;
      }
      set
      {
        basePermissions = value;
      }
    }
    private String description;
    [DataMember]
    public String Description
    {
      get
      {
        return description;
      }
      set
      {
        description = value;
      }
    }
    private bool hidden;
    [DataMember]
    public bool Hidden
    {
      get
      {
        return hidden;
      }
      set
      {
        hidden = value;
      }
    }
    /// <summary>
    /// Missing numeric keys such as Id, Order and RoleTypeKind deserialize as 0, so a stored 0
    /// cannot be told apart from an absent value.
    /// </summary>
    private long id;
    [DataMember]
    public long Id
    {
      get
      {
        return id;
      }
      set
      {
        id = value;
      }
    }
    private String name;
    [DataMember]
    public String Name
    {
      get
      {
        return name;
      }
      set
      {
        name = value;
      }
    }
    private long order;
    [DataMember]
    public long Order
    {
      get
      {
        return order;
      }
      set
      {
        order = value;
      }
    }
    /// <summary>
    /// Kept as the raw number from the payload, not mapped to any enum.
    /// </summary>
    private long roleTypeKind;
    [DataMember]
    public long RoleTypeKind
    {
      get
      {
        return roleTypeKind;
      }
      set
      {
        roleTypeKind = value;
      }
    }
  }
}
