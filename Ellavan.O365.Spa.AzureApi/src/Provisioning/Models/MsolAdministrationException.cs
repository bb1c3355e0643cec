/*
 * Base data contract for administration web service fault details, carrying a help link, message,
 * operation id, source and stack trace. The KnownType list lets the data contract serializer
 * accept any listed derived fault type where this base type is declared. It does not derive from
 * System.Exception, so it is data only and cannot be thrown. Members the contract does not declare
 * are kept in ExtensionData rather than dropped.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.AzureApi.Provisioning.Models
{
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Microsoft.Online.Administration.WebService")]
    [System.Runtime.Serialization.KnownType(typeof(InternalServiceException))]
    [System.Runtime.Serialization.KnownType(typeof(InvalidContextException))]
    [System.Runtime.Serialization.KnownType(typeof(ObjectNotFoundException))]
    [System.Runtime.Serialization.KnownType(typeof(ThrottlingException))]
    [System.Runtime.Serialization.KnownType(typeof(BindingRedirectionException))]
    [System.Runtime.Serialization.KnownType(typeof(InvalidParameterException))]
    [System.Runtime.Serialization.KnownType(typeof(UserAccountDisabledException))]
    [System.Runtime.Serialization.KnownType(typeof(CompanyNotFoundException))]
    [System.Runtime.Serialization.KnownType(typeof(CloudRedirectionException))]
    [System.Runtime.Serialization.KnownType(typeof(ClientVersionException))]
    [System.Runtime.Serialization.KnownType(typeof(NetworkSyntheticFault))]
    [System.Runtime.Serialization.KnownType(typeof(AccessDeniedException))]
    [System.Runtime.Serialization.KnownType(typeof(UserNotFoundException))]
    [System.Runtime.Serialization.KnownType(typeof(DirectoryInternalServiceException))]
    [System.Runtime.Serialization.KnownType(typeof(LiveTokenExpiredException))]
    [System.Runtime.Serialization.KnownType(typeof(TransientServiceErrorException))]
    [System.Runtime.Serialization.KnownType(typeof(DataOperationException))]
    [System.Runtime.Serialization.KnownType(typeof(ServiceUnavailableException))]
    [System.Runtime.Serialization.KnownType(typeof(InvalidHeaderException))]
    public class MsolAdministrationException : IExtensibleDataObject
    {
        private System.Runtime.Serialization.ExtensionDataObject extensionData;
        private string helpLink;
        private string message;
        /// <summary>
        /// Nullable, so a fault without an operation id leaves this null rather than an empty Guid.
        /// </summary>
        private Guid? operationId;
        private string source;
        private string stackTrace;

        /// <summary>
        /// Filled by the serializer with undeclared members, so a read-then-write round trip writes
        /// them back unchanged.
        /// </summary>
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get { return extensionData; } set { extensionData = value; } }

        [DataMember()]
        public string HelpLink { get { return helpLink; } protected set { helpLink = value; } }

        [DataMember()]
        public string Message { get { return message; } protected set { message = value; } }

        [DataMember()]
        public Guid? OperationId { get { return operationId; } protected set { operationId = value; } }

        /// <summary>
        /// Unlike the other members, Source has a public setter, so callers may overwrite it after
        /// deserialization.
        /// </summary>
        [DataMember()]
        public string Source { get { return source; } set { source = value; } }

        [DataMember()]
        public string StackTrace { get { return stackTrace; } protected set { stackTrace = value; } }
    }
}
