/*
 * Wraps ServicesConverter to build a ServiceConfigurationExtended. The core settings come from
 * ServicesConverter seeded with the same defaults. The error-handling retention count is read from
 * the node's ErrorHandlingConfiguration child and falls back to the default count.
 */
using Ellavan.Common.Sit.Converter;
using Ellavan.AuditCore;

namespace Ellavan.Common.Sit.Configuration.Converters
{
    /// <summary>
    /// Converts a service configuration node into an extended service configuration.
    /// </summary>
    public class ServicesExtendedConverter : IConverter<IACNode, ServiceConfigurationExtended>
    {
        private readonly IConverter<IACNode, Ellavan.Common.Sit.OperationService.Configuration.ServiceConfiguration> _serviceConverter;
        private readonly ServiceConfigurationExtended _defaults;

        

        public ServicesExtendedConverter(ServiceConfigurationExtended defaults)
        {
            // The same defaults object seeds the core converter and the retention fallback, so
            // both layers share one source of defaults.
            _serviceConverter = new ServicesConverter(defaults);
            _defaults = Throw.IfNullElseReturn(defaults);
        }

        public ServiceConfigurationExtended Convert(IACNode serviceConfigurationNode)
        {

            var coreConfiguration = _serviceConverter.Convert(serviceConfigurationNode);

            var errorHandlingConfiguration = ReadErrorHandlingConfiguration(serviceConfigurationNode);

            return new ServiceConfigurationExtended(coreConfiguration, errorHandlingConfiguration);

        }

        private ErrorHandlingConfiguration ReadErrorHandlingConfiguration(IACNode serviceConfigurationNode)
        {
            // A null node or a missing child yields a new configuration with the default retention
            // count; a child present without the attribute gives that same count.
            using (var retentionNode = serviceConfigurationNode != null ? serviceConfigurationNode.CheckChildByName(NodesReader.NodeNames.Service.ErrorHandlingConfiguration.Name) : null)
            {
                if (retentionNode == null)
                {
                    return new ErrorHandlingConfiguration(_defaults.ErrorHandlingConfiguration.RetentionCount);
                }

                return new ErrorHandlingConfiguration(retentionNode.GetAttributeInt32(NodesReader.NodeNames.Service.ErrorHandlingConfiguration.RetentionCount, _defaults.ErrorHandlingConfiguration.RetentionCount));
            }

        }

        
    }
}
