/*
 * SOAP header body carrying a client id and a version, serialized in the administration web
 * service namespace. Through IExtensibleDataObject, members that are read but not declared here
 * are kept in ExtensionData and written back when the object is serialized again.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.AzureApi.Provisioning
{
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Microsoft.Online.Administration.WebService")]
    internal class ClientVersionHeader : IExtensibleDataObject
    {
        private System.Runtime.Serialization.ExtensionDataObject extensionData;
        private System.Guid clientId;
        private string version;

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get { return extensionData; } set { extensionData = value; } }

        [DataMember]
        public System.Guid ClientId { get { return clientId; } set { clientId = value; } }

        [DataMember]
        public string Version { get { return version; } set { version = value; } }
    }
}
