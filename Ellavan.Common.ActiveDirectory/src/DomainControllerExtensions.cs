/*
 * Extension that exposes a domain controller's Domain property as a method call.
 */
using System.DirectoryServices.ActiveDirectory;

internal static class DomainControllerExtensions
{
    internal static Domain GetDomain(this DomainController dc)
    {
        return dc.Domain;
    }
}
