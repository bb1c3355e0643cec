/*
 * One changed property of an audited item, with its name plus old and new values, as held in
 * ModifiedProperties.
 */
namespace Ellavan.O365.SharePoint.Interfaces.ManagementApi
{
  using System.Runtime.Serialization;

  [DataContract]
  public class ModifiedProperty
  {
    [DataMember]
    public string Name { get; set; }

    [DataMember]
    public string NewValue { get; set; }

    [DataMember]
    public string OldValue { get; set; }
  }
}
