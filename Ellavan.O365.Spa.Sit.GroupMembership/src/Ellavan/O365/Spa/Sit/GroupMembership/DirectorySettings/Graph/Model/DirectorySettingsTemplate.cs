/*
 * Data contract for a settings template, holding its display name, description and value
 * definitions, each with a name, type and default. Its relative path, "settings/templates", is
 * what DirectorySettingsTemplateBetaReader requests.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Ellavan.O365.Spa.Sit.GroupMembership.Graph.Model;

namespace Ellavan.O365.Spa.Sit.GroupMembership.DirectorySettings.Graph.Model {
  [DataContract]
  public class DirectorySettingsTemplate: SuperGraphObject {
    public override String RelativePath {
      get {
        return "settings/templates";
      }
    }

    [DataMember(Name = "displayName")]
    public String DisplayName { get; protected set; }
    
    [DataMember(Name = "description")]
    public String Description { get; protected set; }
    
    [DataMember(Name = "values")]
    public ICollection<SettingTemplateValue> Values { get; protected set; }
  }
}
