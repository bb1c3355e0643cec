/*
 * ServiceHost base class that stores a host's HostParameters and lets service code find them from
 * the current operation context.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Wcf;

namespace Ellavan.Spa.Services.SpaService
{
    class CustomServiceHostBase : ServiceHost
    {
        public CustomServiceHostBase(Type serviceType, params Uri[] baseAddresses)
            : base(serviceType, baseAddresses)
        {
        }

        /// <summary>
        /// Derived hosts set this; it stays null until they do.
        /// </summary>
        protected HostParameters Parameters {
            get { return parameters; }
            set { parameters = value; }
        }

        /// <summary>
        /// Returns null when the context is null, when its host is not a CustomServiceHostBase, or
        /// when that host has no parameters yet; if throwIfNotFound is true, each of these cases
        /// raises ArgumentException instead.
        /// </summary>
        public static HostParameters GetParameters(OperationContext context, bool throwIfNotFound)
        {
            var host = GetHost(context);
            var parameters = host == null ? null : host.Parameters;

            if (throwIfNotFound && parameters == null) {
                throw new ArgumentException(Properties.Resources.CannotFindHostParametersInContext, "context");
            }

            return parameters;
        }

        private static CustomServiceHostBase GetHost(OperationContext context)
        {
            CustomServiceHostBase result = null;

            if (context != null) {
                if (context.Host is CustomServiceHostBase) {
                    var host = context.Host as CustomServiceHostBase;
                    result = host;
                }
            }

            return result;
        }

        private HostParameters parameters;
    }
}
