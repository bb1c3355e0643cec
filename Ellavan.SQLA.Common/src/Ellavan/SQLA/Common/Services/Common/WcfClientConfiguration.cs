/*
 * Rebuilds a client endpoint from the serviceModel section of a supplied Configuration object. The
 * result covers the address with its identity and headers, the binding, and the endpoint
 * behaviours. GetServiceEndpoint is the entry point: it takes the first channel endpoint matching
 * the contract and name, then calls GetIdentity, GetBinding and InitializeBehavior. GetBinding and
 * InitializeBehavior both read from the same ServiceModelSectionGroup. The result goes into the
 * nested ServiceEndpoint holder. Configuration must be set before GetServiceEndpoint is called.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Security;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;

namespace Ellavan.SQLA.Common.Services.Common
{
    public class WcfClientConfiguration
    {
        public WcfClientConfiguration(Configuration configuration)
        {
            this.Configuration = configuration;
        }

        /// <summary>
        /// Returns null when no client endpoint matches the contract and name; when several match,
        /// only the first is used. A new ConfigurationHelper is built from Configuration on every
        /// call, so a replaced Configuration takes effect on the next call.
        /// </summary>
        public ServiceEndpoint GetServiceEndpoint(Type contractType, string endpointConfigurationName)
        {
            var helper = new ConfigurationHelper(Configuration);
            var channelEndpoint = helper.GetClientChannelEndpoints(contractType, endpointConfigurationName).FirstOrDefault();

            if (channelEndpoint != null)
            {
                ServiceModelSectionGroup serviceModel = helper.GetServiceModelSection();

                // The address joins the endpoint URI, the identity from GetIdentity (null when
                // none is set) and the configured headers; behaviours are added only after the
                // binding has been resolved.
                var result = new ServiceEndpoint
                {
                    Address = new EndpointAddress(channelEndpoint.Address, GetIdentity(channelEndpoint.Identity), channelEndpoint.Headers.Headers),
                    Binding = GetBinding(channelEndpoint.Binding, channelEndpoint.BindingConfiguration, serviceModel),
                };

                InitializeBehavior(channelEndpoint.BehaviorConfiguration, result, serviceModel);

                return result;
            }
            return null;
        }

        /// <summary>
        /// Looks up the named endpoint behaviour by key; a missing name, or one with no matching
        /// behaviour in the collection, adds no behaviours.
        /// </summary>
        private static void InitializeBehavior(string behaviorConfiguration, ServiceEndpoint endpoint, ServiceModelSectionGroup serviceModelSection)
        {
            if (behaviorConfiguration == null || !serviceModelSection.Behaviors.EndpointBehaviors.ContainsKey(behaviorConfiguration))
                return;
            foreach (BehaviorExtensionElement behaviorElement in serviceModelSection.Behaviors.EndpointBehaviors[behaviorConfiguration])
            {
                // CreateBehavior is not public on BehaviorExtensionElement, so it is invoked by
                // reflection with Instance and NonPublic flags to get each element's runtime
                // behaviour. A null result is skipped, and a non-null result that is not an
                // IEndpointBehavior fails at the cast.
                object createdBehavior = behaviorElement.GetType().InvokeMember("CreateBehavior",
                                                                                System.Reflection.BindingFlags.InvokeMethod
                                                                                | System.Reflection.BindingFlags.Instance
                                                                                | System.Reflection.BindingFlags.NonPublic,
                                                                                null, behaviorElement, null,
                                                                                System.Globalization.CultureInfo.InvariantCulture);

                if (createdBehavior != null)
                    endpoint.Behaviors.Add((IEndpointBehavior)createdBehavior);
            }
        }

        /// <summary>
        /// Checks userPrincipalName, servicePrincipalName, dns, rsa and certificate in that order;
        /// the first whose value was set in config (origin not Default) decides the identity. For
        /// example, if both dns and rsa are set, a DNS identity is returned. Returns null when none
        /// is set.
        /// </summary>
        private static EndpointIdentity GetIdentity(IdentityElement element)
        {
            System.Configuration.PropertyInformationCollection properties = element.ElementInformation.Properties;
            if (properties["userPrincipalName"].ValueOrigin != System.Configuration.PropertyValueOrigin.Default)
                return EndpointIdentity.CreateUpnIdentity(element.UserPrincipalName.Value);
            if (properties["servicePrincipalName"].ValueOrigin != System.Configuration.PropertyValueOrigin.Default)
                return EndpointIdentity.CreateSpnIdentity(element.ServicePrincipalName.Value);
            if (properties["dns"].ValueOrigin != System.Configuration.PropertyValueOrigin.Default)
                return EndpointIdentity.CreateDnsIdentity(element.Dns.Value);
            if (properties["rsa"].ValueOrigin != System.Configuration.PropertyValueOrigin.Default)
                return EndpointIdentity.CreateRsaIdentity(element.Rsa.Value);
            if (properties["certificate"].ValueOrigin != System.Configuration.PropertyValueOrigin.Default)
            {
                var identityCertificate = new X509Certificate2Collection();
                // The base64 EncodedValue may hold several certificates: the first becomes the
                // primary identity and the rest are passed as supporting certificates. For
                // example, with three imported, index 0 is primary and the other two are
                // supporting.
                identityCertificate.Import(Convert.FromBase64String(element.Certificate.EncodedValue));
                if (identityCertificate.Count == 0)
                {
                    throw new InvalidOperationException("Cannot deserialize the certificate identity element.");
                }
                X509Certificate2 primaryCertificate = identityCertificate[0];
                identityCertificate.RemoveAt(0);
                return EndpointIdentity.CreateX509CertificateIdentity(primaryCertificate, identityCertificate);
            }
            return null;
        }

        /// <summary>
        /// Gets the binding collection for the binding type. If one of its configured elements
        /// carries the requested configuration name, the binding is built from that element and its
        /// settings are applied. Otherwise, when there are no configured elements or no name
        /// matches, the binding is resolved from the collection as a whole.
        /// </summary>
        private static Binding GetBinding(string bindingType, string bindingConfiguration, ServiceModelSectionGroup serviceModelSection)
        {
            var bindings = serviceModelSection.Bindings[bindingType];
            if (bindings.ConfiguredBindings.Count > 0)
            {
                var bindingConfigurationElement = bindings.ConfiguredBindings.FirstOrDefault(e => e.Name == bindingConfiguration);
                if (bindingConfigurationElement != null)
                {
                    Binding result = BindingResolver.ResolveElementBinding(bindingConfigurationElement);
                    if (bindingConfigurationElement != null)
                        bindingConfigurationElement.ApplyConfiguration(result);
                    return result;
                }
            }
            return BindingResolver.ResolveCollectionBinding(bindings);
        }

        /// <summary>
        /// Read anew on each GetServiceEndpoint call, so it may be set through the constructor or
        /// replaced later.
        /// </summary>
        public Configuration Configuration { get; set; }

        /// <summary>
        /// Plain holder for the resolved address, binding and behaviours. Behaviors is created in
        /// the constructor and has only a private setter, so callers add to it but cannot replace
        /// it. Because KeyedByTypeCollection is keyed by type, adding a second behaviour of the
        /// same type throws.
        /// </summary>
        public class ServiceEndpoint
        {
            private KeyedByTypeCollection<IEndpointBehavior> _behaviors;

            public ServiceEndpoint() : base()
            {
                Behaviors = new KeyedByTypeCollection<IEndpointBehavior>();
            }

            public EndpointAddress Address { get; set; }

            public Binding Binding { get; set; }

            public KeyedByTypeCollection<IEndpointBehavior> Behaviors { get => _behaviors; private set => _behaviors = value; }
        }
    }
}
