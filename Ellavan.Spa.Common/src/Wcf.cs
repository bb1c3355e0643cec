// Written from its callers (171 ManagementService, ConfigurationService, HealthService,
// StateInTimeService, EventService; 172 HealthServiceClient, TaskServiceClient,
// ConfigurationServiceClient, StateInTimeServiceClient, StatisticsCollectorServiceClient): the WCF
// helpers of Ellavan.Spa.Common, missing from the tree. ErrorHandlerBehaviorAttribute puts an
// error handler on every dispatcher of a service: it logs an unhandled exception and sends the
// client a fault of the default exception type; ClientBaseEx is the base of the clients.
using System;
using System.Collections.ObjectModel;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Ellavan.Spa.Common.Services
{
    /// <summary>The fault a service sends for a failure its operation did not turn into a fault itself.</summary>
    public class ServerRuntimeException : Exception
    {
        public ServerRuntimeException(string message)
            : base(message)
        {
        }
    }

    /// <summary>Gives the error handler its logger.</summary>
    public class DefaultLogManager
    {
        public global::Common.Logging.ILog GetLogger(Type type)
        {
            return global::Common.Logging.LogManager.GetLogger(type);
        }
    }

    /// <summary>Logs an unhandled exception of a service operation and turns it into a fault.</summary>
    public class ErrorHandler<TLogManager> : IErrorHandler
        where TLogManager : DefaultLogManager, new()
    {
        private readonly global::Common.Logging.ILog _log = new TLogManager().GetLogger(typeof(ErrorHandler<TLogManager>));

        public Type DefaultExceptionType { get; set; }

        public bool HandleError(Exception error)
        {
            _log.Error("Unhandled exception of a service operation.", error);
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            if (error is FaultException)
                return;
            var faultException = new FaultException(new FaultReason(error.Message), new FaultCode((DefaultExceptionType ?? typeof(ServerRuntimeException)).Name));
            fault = Message.CreateMessage(version, faultException.CreateMessageFault(), faultException.Action);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ErrorHandlerBehaviorAttribute : Attribute, IServiceBehavior
    {
        private readonly Type _errorHandlerType;

        public ErrorHandlerBehaviorAttribute(Type errorHandlerType)
        {
            _errorHandlerType = errorHandlerType ?? throw new ArgumentNullException(nameof(errorHandlerType));
        }

        public Type DefaultExceptionType { get; set; }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcherBase dispatcherBase in serviceHostBase.ChannelDispatchers)
            {
                var dispatcher = dispatcherBase as ChannelDispatcher;
                if (dispatcher == null)
                    continue;
                var handler = (IErrorHandler)Activator.CreateInstance(_errorHandlerType);
                var property = _errorHandlerType.GetProperty("DefaultExceptionType");
                if (property != null)
                    property.SetValue(handler, DefaultExceptionType);
                dispatcher.ErrorHandlers.Add(handler);
            }
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }

    /// <summary>
    /// A WCF client whose endpoint (address and binding) is the client endpoint for TChannel in the
    /// given configuration file (the program's own when none is given). The channel is made on first
    /// use.
    /// </summary>
    public abstract class ClientBaseEx<TChannel> : IDisposable
        where TChannel : class
    {
        private readonly ChannelFactory<TChannel> _factory;
        private readonly object _syncRoot = new object();
        private TChannel _channel;

        protected ClientBaseEx()
            : this(null)
        {
        }

        protected ClientBaseEx(Configuration configuration)
        {
            var configurationToUse = configuration ?? ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            var group = System.ServiceModel.Configuration.ServiceModelSectionGroup.GetSectionGroup(configurationToUse);
            var endpoint = FindEndpoint(group, configurationToUse);
            _factory = new ChannelFactory<TChannel>(CreateBinding(group, endpoint), new EndpointAddress(endpoint.Address));
        }

        protected TChannel Channel
        {
            get
            {
                lock (_syncRoot)
                    return _channel ?? (_channel = _factory.CreateChannel());
            }
        }

        public void Dispose()
        {
            lock (_syncRoot)
            {
                Close(_channel as ICommunicationObject);
                _channel = null;
                Close(_factory);
            }
        }

        private static System.ServiceModel.Configuration.ChannelEndpointElement FindEndpoint(System.ServiceModel.Configuration.ServiceModelSectionGroup group, Configuration configuration)
        {
            if (group != null)
            {
                foreach (System.ServiceModel.Configuration.ChannelEndpointElement endpoint in group.Client.Endpoints)
                {
                    if (endpoint.Contract == typeof(TChannel).FullName || endpoint.Contract == typeof(TChannel).Name)
                        return endpoint;
                }
            }
            throw new InvalidOperationException($"No client endpoint for {typeof(TChannel).FullName} in {configuration.FilePath}.");
        }

        /// <summary>The endpoint's binding, with the named binding configuration of that file applied.</summary>
        private static Binding CreateBinding(System.ServiceModel.Configuration.ServiceModelSectionGroup group, System.ServiceModel.Configuration.ChannelEndpointElement endpoint)
        {
            var collection = group.Bindings[endpoint.Binding];
            var binding = (Binding)Activator.CreateInstance(collection.BindingType);
            foreach (System.ServiceModel.Configuration.IBindingConfigurationElement element in collection.ConfiguredBindings)
            {
                if (element.Name == endpoint.BindingConfiguration)
                    element.ApplyConfiguration(binding);
            }
            return binding;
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
