/*
 * Identifies one setting by its template name and setting name, and records the type its string
 * value converts to.
 */
using System;
namespace Ellavan.O365.Spa.Sit.GroupMembership.DirectorySettings {
  public class QualifiedSetting {
    private readonly string templateName;
    private readonly string name;
    private readonly Type valueType;


    public QualifiedSetting(string templateName, string name,  Type valueType) {
      this.templateName = templateName;
      this.name = name;
      this.valueType = valueType;
    }

    public string TemplateName {
      get {
        return templateName;
      }
    }

    public string Name {
      get {
        return name;
      }
    }

    public Type ValueType {
      get {
        return valueType;
      }
    }

    /// <summary>
    /// Uses Convert.ChangeType on the string. For bool, "True" or "false" parse regardless of case,
    /// "yes" throws FormatException, and null throws because bool is a value type.
    /// </summary>
    public virtual object ParseValue(string value) {
      return Convert.ChangeType(value, ValueType);
    }
  }
}
