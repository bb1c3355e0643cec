/*
 * Endpoint behavior that, when applied to a client endpoint, registers a HeaderInjector sharing
 * the given bearer header provider, so each request sent through that client gets the identity and
 * version headers. Binding parameters, dispatch and validation are left as no-ops.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Description;

namespace Ellavan.O365.Spa.AzureApi.Provisioning
{
    class HeaderInjectorCustomBehavior : IEndpointBehavior
    {
        private IBearerHeaderProvider bearerHeaderProvider;

        internal HeaderInjectorCustomBehavior(IBearerHeaderProvider bearerProvider)
        {
            bearerHeaderProvider = bearerProvider;
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            clientRuntime.MessageInspectors.Add(new HeaderInjector(bearerHeaderProvider));
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher) { }

        public void Validate(ServiceEndpoint endpoint) { }
    }
}
