using System.Collections.Generic;
using Ellavan.ADA.ActiveDirectory.Services;

namespace Ellavan.O365.MailboxPermissions
{
    /// <summary>
    /// Missing from the tree; written from its caller (PermissionCollectorWorkerCreator.CollectWellKnown,
    /// which looks these up by SID): the well-known principals of 007's WellKnownSecurityPrincipal.
    /// </summary>
    public static class WellKnownNames
    {
        public static readonly IEnumerable<string> principalNames = new[]
        {
            WellKnownSecurityPrincipal.Self.Value,
            WellKnownSecurityPrincipal.Everyone.Value,
            WellKnownSecurityPrincipal.Anonymouos.Value,
            WellKnownSecurityPrincipal.System.Value
        };
    }
}
