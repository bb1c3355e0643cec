/*
 * Fault detail carrying a parameter name, read from the ParameterName member. Callers can read it,
 * but only derived types set it.
 */
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.AzureApi.Provisioning.Models
{
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Microsoft.Online.Administration.WebService")]
    public class InvalidParameterException : MsolAdministrationException
    {
        private string parameterName;

        [DataMember()]
        public string ParameterName { get { return parameterName; } protected set { parameterName = value; } }
    }
}
