/*
 * Numbers the kinds of user behind an audited action, from 0 to 6 without gaps. DataContract
 * serialization writes member names.
 */
using System.Runtime.Serialization;

namespace Ellavan.O365.SharePoint.Interfaces.ManagementApi
{
  [DataContract]
  public enum UserType
  {
    [EnumMember]
    Regular = 0,

    [EnumMember]
    Reserved = 1,

    [EnumMember]
    Admin = 2,

    [EnumMember]
    DcAdmin = 3,

    [EnumMember]
    System = 4,

    [EnumMember]
    Application = 5,

    [EnumMember]
    ServicePrincipal = 6
  }
}
