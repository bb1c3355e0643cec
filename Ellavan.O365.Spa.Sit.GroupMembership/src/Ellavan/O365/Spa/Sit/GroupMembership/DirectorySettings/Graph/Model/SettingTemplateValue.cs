/*
 * Describes one value that a settings template defines: its name, declared type, default and
 * description. All four are kept as strings, just as the JSON supplies them.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.Sit.GroupMembership.DirectorySettings.Graph.Model {
  [DataContract]
  public class SettingTemplateValue {
    [DataMember(Name = "name")]
    public String Name { get; protected set; }
    
    [DataMember(Name = "type")]
    public String Type { get; protected set; }
    
    [DataMember(Name = "defaultValue")]
    public String DefaultValue { get; protected set; }
    
    [DataMember(Name = "description")]
    public String Description { get; protected set; }
  }
}
