/*
 * Minimal Graph object addressed at "directoryObjects"; it adds no members to SuperGraphObject.
 */
using System;
using System.Runtime.Serialization;
using Ellavan.O365.Spa.Sit.GroupMembership.Graph.Model;

namespace Ellavan.O365.Spa.Sit.GroupMembership.Graph.Model {
  [DataContract]
  internal sealed class DirectoryObject: SuperGraphObject {
    public override String RelativePath {
      get {
        return "directoryObjects";
      }
    }
  }
}
