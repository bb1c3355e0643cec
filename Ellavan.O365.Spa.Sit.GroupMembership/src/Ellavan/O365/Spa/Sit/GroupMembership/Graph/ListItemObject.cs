/*
 * Wraps a list item whose "fields" payload deserializes into T. RelativePath throws, so this type
 * cannot supply a request path.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.Sit.GroupMembership.Graph {
  [DataContract]
  internal sealed class ListItemObject<T>: Model.SuperGraphObject {
    public override String RelativePath {
      get {
        throw new NotSupportedException();
      }
    }

    [DataMember(Name = "fields")]
    public T Fields { get; protected set; }
  }
}
