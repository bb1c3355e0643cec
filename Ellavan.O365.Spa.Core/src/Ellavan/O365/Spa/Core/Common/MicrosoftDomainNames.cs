// Written from its caller (CertHelper.BuildTenantList): the Microsoft domains appended to a tenant's
// name to name the key containers of the SharePoint Online and the Teams app certificates.
namespace Ellavan.O365.Spa.Core.Common
{
    public static class MicrosoftDomainNames
    {
        public const string SpaAppClientDomain = ".sharepoint.com";

        public const string SpaTeamsAppClientDomain = ".teams.microsoft.com";
    }
}
