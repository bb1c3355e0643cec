/*
 * Builds a ServiceProvider for the given endpoint and sets the ping configuration and cancellation
 * token in its initializer, so both are in place before the caller receives the provider.
 */
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Configurations;

namespace Ellavan.Spa.Services.SpaServiceHost.Clients {
    internal static class Factory {
        public static ServiceProvider GetServiceProvider(string endpoint, IServicePingConfiguration taskServicePingConfiguration, CancellationToken cancellationToken) {
            return new ServiceProvider(endpoint) {
                TaskServicePingConfiguration = taskServicePingConfiguration,
                CancellationToken = cancellationToken,
            };
        }
    }
}
