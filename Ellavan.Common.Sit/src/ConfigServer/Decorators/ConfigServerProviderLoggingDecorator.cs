/*
 * Wraps a configuration server provider so that each server it supplies comes back decorated with
 * ConfigServerLoggingDecorator, all sharing the one tracer given here.
 */
using Ellavan.AuditCore;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Tracer;
namespace Ellavan.Common.Sit.ConfigServer.Decorators
{
    public class ConfigServerProviderLoggingDecorator : IProvider<IConfigServer>
    {
        private readonly IProvider<IConfigServer> target;
        private readonly ITracer tracer;
        public ConfigServerProviderLoggingDecorator(IProvider<IConfigServer> target, ITracer tracer)
        {
            this.target = target;
            this.tracer = tracer;
        }
        public IConfigServer Get()
        {
            // A new decorator is built on every Get call around whatever the wrapped provider
            // returns; nothing is cached here.
            return new ConfigServerLoggingDecorator(target.Get(), tracer);
        }
    }
}
