/*
 * Declares the WCF contract for the provisioning service's ListSubscriptions operation, both as a
 * blocking call and as a Begin/End pair. IBearerHeaderProvider separately supplies the bearer
 * authorization header as a string.
 */
using System;
using System.ServiceModel;
using Ellavan.O365.Spa.AzureApi.Provisioning.Models;

namespace Ellavan.O365.Spa.AzureApi.Provisioning
{
    public interface IBearerHeaderProvider
    {
        string GetBearerHeader();
    }

    /// <summary>
    /// ConfigurationName links this contract to the endpoint configuration of that name. Namespace
    /// sets the XML namespace of its messages.
    /// </summary>
    [ServiceContract(Namespace = "http://provisioning.microsoftonline.com/", ConfigurationName = "IProvisioningWebService")]
    public interface IProvisioningWebService
    {
        /// <summary>
        /// Each FaultContract lets WCF turn a SOAP fault with that detail type into
        /// FaultException&lt;T&gt; for the caller. Undeclared faults arrive as a plain
        /// FaultException.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof (AccessDeniedException))]
        [FaultContract(typeof (ClientVersionException))]
        [FaultContract(typeof (TransientServiceErrorException))]
        [FaultContract(typeof (ThrottlingException))]
        [FaultContract(typeof (InvalidParameterException))]
        [FaultContract(typeof (CloudRedirectionException))]
        [FaultContract(typeof (LiveTokenExpiredException))]
        [FaultContract(typeof (InvalidHeaderException))]
        [FaultContract(typeof (CompanyNotFoundException))]
        [FaultContract(typeof (InvalidContextException))]
        [FaultContract(typeof (BindingRedirectionException))]
        [FaultContract(typeof (NetworkSyntheticFault))]
        [FaultContract(typeof (ServiceUnavailableException))]
        [FaultContract(typeof (UserAccountDisabledException))]
        [FaultContract(typeof (UserNotFoundException))]
        [FaultContract(typeof (InternalServiceException))]
        [FaultContract(typeof (DirectoryInternalServiceException))]
        ListSubscriptionsResponse ListSubscriptions(Request request);

        /// <summary>
        /// AsyncPattern = true makes WCF treat this Begin/End pair as the same ListSubscriptions
        /// operation. EndListSubscriptions needs the IAsyncResult from Begin.
        /// </summary>
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginListSubscriptions(Request request, AsyncCallback callback, object asyncState);
        ListSubscriptionsResponse EndListSubscriptions(IAsyncResult result);
    }
}
