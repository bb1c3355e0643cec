// Written from its subclass DataClassificationClient, which calls Channel and Dispose; the original
// base class was lost.
using System;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace Ellavan.SQLA.Common.Services.Common
{
    /// <summary>
    /// WCF client whose endpoint (address, binding, behaviours) comes from the shared services
    /// configuration file through <see cref="WcfClientConfiguration"/>.
    /// </summary>
    public abstract class ClientBaseEx<TChannel> : IDisposable
        where TChannel : class
    {
        private readonly ChannelFactory<TChannel> factory;
        private readonly object syncRoot = new object();
        private TChannel channel;

        protected ClientBaseEx()
            : this(null)
        {
        }

        protected ClientBaseEx(string endpointConfigurationName)
        {
            var configuration = new WcfClientConfiguration(ServiceConfigurationFactory.GetConfiguration());
            var endpoint = configuration.GetServiceEndpoint(typeof(TChannel), endpointConfigurationName);
            if (endpoint == null)
                throw new InvalidOperationException($"No client endpoint for {typeof(TChannel).FullName} in {ServiceConfigurationFactory.GetPath()}.");

            factory = new ChannelFactory<TChannel>(endpoint.Binding, endpoint.Address);
            foreach (IEndpointBehavior behavior in endpoint.Behaviors)
            {
                factory.Endpoint.Behaviors.Remove(behavior.GetType());
                factory.Endpoint.Behaviors.Add(behavior);
            }
        }

        protected TChannel Channel
        {
            get
            {
                lock (syncRoot)
                    return channel ?? (channel = factory.CreateChannel());
            }
        }

        public void Dispose()
        {
            lock (syncRoot)
            {
                Close(channel as ICommunicationObject);
                channel = null;
                Close(factory);
            }
        }

        private static void Close(ICommunicationObject communicationObject)
        {
            if (communicationObject == null)
                return;
            try
            {
                if (communicationObject.State == CommunicationState.Faulted)
                    communicationObject.Abort();
                else
                    communicationObject.Close();
            }
            catch (Exception)
            {
                communicationObject.Abort();
            }
        }
    }
}
