/*
 * Data contract for one requested access entry, equal to another when id and type match ignoring
 * case.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.Common.AzureApi.GraphAPI.Models {
  [DataContract]
  public class ResourceAccess : IEquatable<ResourceAccess> {
    private string _id;
    private string _type;

    [DataMember(IsRequired = true)]
    public string id {
      get { return _id; }
      set { _id = value; }
    }

    [DataMember(IsRequired = false)]
    public string type {
      get { return _type; }
      set { _type = value; }
    }

    public bool Equals(ResourceAccess other) {
      if (other == null)
        return false;
      // The match is ordinal and case-insensitive on both members, and two null members count as
      // equal; so id "A1", type "x" equals id "a1", type "X".
      if (String.Equals(id, other.id, StringComparison.OrdinalIgnoreCase) && String.Equals(type, other.type, StringComparison.OrdinalIgnoreCase))
        return true;

      return false;
    }
  }
}
