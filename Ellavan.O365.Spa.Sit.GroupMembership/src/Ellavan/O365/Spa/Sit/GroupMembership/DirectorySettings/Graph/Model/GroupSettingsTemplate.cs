/*
 * Same shape as DirectorySettingsTemplate, addressed at "settings/groups/templates";
 * GroupSettingsTemplateReader takes its request path from here.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.Sit.GroupMembership.DirectorySettings.Graph.Model {
  [DataContract]
  public class GroupSettingsTemplate : DirectorySettingsTemplate {
    public override String RelativePath {
      get {
        return "settings/groups/templates";
      }
    }
  }
}
