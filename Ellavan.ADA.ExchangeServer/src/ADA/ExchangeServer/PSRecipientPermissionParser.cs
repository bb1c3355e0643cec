/*
 * Copies eight named attributes of a PowerShell permission object into a new
 * PSRecipientPermission. It reads IsInherited and IsValid as bool and the rest as strings, with no
 * other checks.
 */
using System.Management.Automation;
using Ellavan.Common.Powershell.Extensions;

namespace Ellavan.ADA.ExchangeServer
{
  public class PSRecipientPermissionParser
  {
    public static PSRecipientPermission Parse(PSObject pso)
    {
      return new PSRecipientPermission
      {
        Identity = pso.GetAttribute("Identity"),
        Trustee = pso.GetAttribute("Trustee"),
        AccessControlType = pso.GetAttribute("AccessControlType"),
        AccessRights = pso.GetAttribute("AccessRights"),
        IsInherited = pso.GetAttribute<bool>("IsInherited"),
        InheritanceType = pso.GetAttribute("InheritanceType"),
        IsValid = pso.GetAttribute<bool>("IsValid"),
        ObjectState = pso.GetAttribute("ObjectState")
      };
    }
  }
}
