/*
 * Holds the namespace strings the data contracts use, so that their names match the server's: a
 * fixed serializer prefix plus a server-side namespace.
 */
namespace Ellavan.O365.Spa.AzureApi.Provisioning.Models
{
    internal static class ServerSideNamespaces
    {
        public const string MsoAdministrationWebService = "http://schemas.datacontract.org/2004/07/Microsoft.Online.Administration.WebService";
        public const string MsoAdministration = "http://schemas.datacontract.org/2004/07/Microsoft.Online.Administration";
    }
}
