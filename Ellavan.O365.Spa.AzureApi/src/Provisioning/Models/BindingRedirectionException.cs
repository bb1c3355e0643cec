/*
 * Fault detail listing locations, read into Locations. The setter is protected, so only
 * deserialization or derived types fill it.
 */
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.AzureApi.Provisioning.Models
{
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Microsoft.Online.Administration.WebService")]
    public class BindingRedirectionException : MsolAdministrationException
    {
        private string[] locations;

        [DataMember()]
        public string[] Locations { get { return locations; } protected set { locations = value; } }
    }
}
