// Written from their callers (IProvisioningWebService's fault contracts, MsolAdministrationException's
// known types): the faults the provisioning service sends, each only its type name on the wire.
using System.Runtime.Serialization;

namespace Ellavan.O365.Spa.AzureApi.Provisioning.Models
{
    [DataContract(Namespace = ServerSideNamespaces.MsoAdministrationWebService)]
    public class AccessDeniedException : MsolAdministrationException
    {
    }

    [DataContract(Namespace = ServerSideNamespaces.MsoAdministrationWebService)]
    public class ClientVersionException : MsolAdministrationException
    {
    }

    [DataContract(Namespace = ServerSideNamespaces.MsoAdministrationWebService)]
    public class TransientServiceErrorException : MsolAdministrationException
    {
    }

    [DataContract(Namespace = ServerSideNamespaces.MsoAdministrationWebService)]
    public class ThrottlingException : MsolAdministrationException
    {
    }

    [DataContract(Namespace = ServerSideNamespaces.MsoAdministrationWebService)]
    public class LiveTokenExpiredException : MsolAdministrationException
    {
    }

    [DataContract(Namespace = ServerSideNamespaces.MsoAdministrationWebService)]
    public class InvalidHeaderException : MsolAdministrationException
    {
    }

    [DataContract(Namespace = ServerSideNamespaces.MsoAdministrationWebService)]
    public class CompanyNotFoundException : MsolAdministrationException
    {
    }

    [DataContract(Namespace = ServerSideNamespaces.MsoAdministrationWebService)]
    public class InvalidContextException : MsolAdministrationException
    {
    }

    [DataContract(Namespace = ServerSideNamespaces.MsoAdministrationWebService)]
    public class NetworkSyntheticFault : MsolAdministrationException
    {
    }

    [DataContract(Namespace = ServerSideNamespaces.MsoAdministrationWebService)]
    public class ServiceUnavailableException : MsolAdministrationException
    {
    }

    [DataContract(Namespace = ServerSideNamespaces.MsoAdministrationWebService)]
    public class UserAccountDisabledException : MsolAdministrationException
    {
    }

    [DataContract(Namespace = ServerSideNamespaces.MsoAdministrationWebService)]
    public class UserNotFoundException : MsolAdministrationException
    {
    }

    [DataContract(Namespace = ServerSideNamespaces.MsoAdministrationWebService)]
    public class InternalServiceException : MsolAdministrationException
    {
    }

    [DataContract(Namespace = ServerSideNamespaces.MsoAdministrationWebService)]
    public class DirectoryInternalServiceException : MsolAdministrationException
    {
    }

    [DataContract(Namespace = ServerSideNamespaces.MsoAdministrationWebService)]
    public class ObjectNotFoundException : MsolAdministrationException
    {
    }

    [DataContract(Namespace = ServerSideNamespaces.MsoAdministrationWebService)]
    public class DataOperationException : MsolAdministrationException
    {
    }
}
