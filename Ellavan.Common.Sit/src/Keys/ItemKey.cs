/*
 * Identifies an item by Guid and name within a container, serializable as a data contract.
 * Equality and hashing use the id and name but not the container.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

namespace Ellavan.Common.Sit.Keys
{
  [DataContract(Namespace = "sqla", Name = "ItemKey")]
  public class ItemKey : Key
  {
    private Guid _id;

    private string _name;

    /// <summary>
    /// Used for serialization and display only, so keys with the same id and name in different
    /// containers compare equal.
    /// </summary>
    private ContainerKey _container;

    public ItemKey(Guid id, string name, ContainerKey container)
    {
      this.Id = id;
      this.Name = name;
      this.Container = container;
    }

    [DataMember(Name = "ItemId")]
    public Guid Id
    {
      get
      {
        return _id;
      }
      private set
      {
        _id = value;
      }
    }

    [DataMember(Name = "ItemName")]
    public string Name
    {
      get
      {
        return _name;
      }
      private set
      {
        _name = value;
      }
    }

    [DataMember(Name = "Container")]
    public ContainerKey Container
    {
      get
      {
        return _container;
      }
      private set
      {
        _container = value;
      }
    }

    public override string ToString()
    {
      var builder = new StringBuilder("ItemKey");
      builder.Append("{")
             .Append("Id")
             .Append(" : ");

      // The container appends through its own ToString, nesting as ItemKey{Id : …, Name : …,
      // Container : ContainerKey{Id : …, }, }; a null name or container appends nothing.
      return builder.Append(this.Id)
                    .Append(", ")
                    .Append("Name")
                    .Append(" : ")
                    .Append(this.Name)
                    .Append(", ")
                    .Append("Container")
                    .Append(" : ")
                    .Append(this.Container)
                    .Append(", ")
                    .Append('}').ToString();
    }

    public override bool Equals(object obj)
    {
      var other = obj as ItemKey;
      if (other != null && this.Id.Equals(other.Id))
      {
        // Names compare ordinally with ==, so names that differ only by case make distinct keys.
        return this.Name == other.Name;
      }
      return false;
    }

    public override int GetHashCode()
    {
      const int seed = 674604344;
      // The id hash is added to a seed, multiplied by -1521134295, and the name hash is added;
      // EqualityComparer returns 0 for a null name, so null names hash without error.
      var hash = ((seed + EqualityComparer<Guid>.Default.GetHashCode(this.Id)) * -1521134295) + EqualityComparer<string>.Default.GetHashCode(this.Name);
      return hash;
    }
  }
}
