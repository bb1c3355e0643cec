// Written from its caller (SqlaSitManagerServiceFactory.CreateCollectorCore): the provider the
// collector host reads each item's tracer from, lost from Ellavan.SQLA.Sit.Manager. The host gets its
// item's configuration with each collect call; from here it takes only the item's tracer.
using Ellavan.Common.Sit.Configuration;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Tracer;

namespace Ellavan.SQLA.Sit.Manager
{
    internal static class ConfigurationProviderExtensions
    {
        public static IProvider<ItemKey, ITracer> GetItemConfigurationProvider(this IConfigurationProvider configurationProvider, IProvider<ItemKey, ITracer> itemTracerProvider)
        {
            return itemTracerProvider;
        }
    }
}
