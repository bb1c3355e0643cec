/*
 * Fault detail naming a target cloud id, filled by data contract deserialization. Its setter is
 * callable only from derived types.
 */
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.AzureApi.Provisioning.Models
{
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Microsoft.Online.Administration.WebService")]
    public class CloudRedirectionException : MsolAdministrationException
    {
        private string targetCloudId;

        [DataMember()]
        public string TargetCloudId { get { return targetCloudId; } protected set { targetCloudId = value; } }
    }
}
