/*
 * Identifies a container by Guid, serializable as a data contract, with value equality on the id.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

namespace Ellavan.Common.Sit.Keys
{
  [DataContract(Namespace = "sqla", Name = "ContainerKey")]
  // ReSharper disable once InconsistentNaming
  public class ContainerKey : Key
  {
    private Guid _id;

    public ContainerKey(Guid id)
    {
      this.Id = id;
    }

    [DataMember(Name = "ContainerId")]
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

    public override string ToString()
    {
      // Produces text such as ContainerKey{Id : <guid>, }.
      var builder = new StringBuilder("ContainerKey");
      builder.Append("{")
             .Append("Id")
             .Append(" : ");
      return builder.Append(this.Id).Append(", ").Append('}').ToString();
    }

    public override bool Equals(object obj)
    {
      // Matches only another ContainerKey or subclass with the same id; null or any other type
      // gives false.
      var other = obj as ContainerKey;
      if (other != null)
      {
        return this.Id.Equals(other.Id);
      }
      return false;
    }

    public override int GetHashCode()
    {
      // A constant seed plus the Guid hash, so equal ids always give equal hashes, as Equals
      // needs.
      const int seed = -847318419;
      var hash = seed + EqualityComparer<Guid>.Default.GetHashCode(this.Id);
      return hash;
    }
  }
}
