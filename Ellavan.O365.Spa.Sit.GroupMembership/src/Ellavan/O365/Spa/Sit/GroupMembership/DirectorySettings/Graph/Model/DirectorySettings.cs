/*
 * Data contract for a settings object read from Graph, holding its display name, the id of its
 * template and its name/value pairs. Its relative path is "settings", and the serializer fills the
 * protected setters.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Ellavan.O365.Spa.Sit.GroupMembership.Graph.Model;

namespace Ellavan.O365.Spa.Sit.GroupMembership.DirectorySettings.Graph.Model {
  [DataContract]
  public class DirectorySettings: SuperGraphObject {
    public override String RelativePath {
      get {
        return "settings";
      }
    }
    
    [DataMember(Name = "displayName")]
    public String DisplayName { get; protected set; }
    
    [DataMember(Name = "templateId")]
    public String TemplateId { get; protected set; }
    
    [DataMember(Name = "values")]
    public ICollection<SettingValue> Values { get; protected set; }
  }
}
