/*
 * One name/value pair of a settings object. The value stays a string until
 * QualifiedSetting.ParseValue converts it to the setting's type.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.Sit.GroupMembership.DirectorySettings.Graph.Model {
  [DataContract]
  public class SettingValue {
    public SettingValue(String name, String value) {
      Name = name;
      Value = value;
    }

    [DataMember(Name = "name")]
    public String Name { get; protected set; }
    
    [DataMember(Name = "value")]
    public String Value { get; protected set; }
  }
}
