/*
 * Same shape as DirectorySettings, but addressed at the relative path "settings/groups" instead of
 * "settings".
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.Sit.GroupMembership.DirectorySettings.Graph.Model {
  [DataContract]
  public class GroupSettings: DirectorySettings {
    public override String RelativePath {
      get {
        return "settings/groups";
      }
    }
  }
}
