/*
 * Extends the ServiceConfiguration read by CustomServicesConverter into a
 * ServiceConfigurationExtended. It adds an ErrorHandlingConfiguration built from the
 * RetentionCount attribute of the node's ErrorHandlingConfiguration child.
 */
using Ellavan.AuditCore;
using Ellavan.Common.Sit.Configuration.NodesReader;
using Ellavan.Common.Sit.Converter;
using Ellavan.Common.Sit.OperationService.Configuration;

namespace Ellavan.Common.Sit.Configuration.Converters
{
    public class CustomServicesExtendedConverter : IConverter<IACNode, ServiceConfigurationExtended>
    {
        private readonly IConverter<IACNode, ServiceConfiguration> _customServicesConverter;

        public CustomServicesExtendedConverter()
        {
            _customServicesConverter = new CustomServicesConverter();
        }

        public ServiceConfigurationExtended Convert(IACNode serviceConfigurationNode)
        {
            // The base configuration is read first, so a node with an unsupported schedule or
            // retry type throws before the error handling child is read.
            var result = new ServiceConfigurationExtended(
                _customServicesConverter.Convert(serviceConfigurationNode),
                ReadErrorHandlingConfigurationNode(serviceConfigurationNode));

            return result;
        }

        private ErrorHandlingConfiguration ReadErrorHandlingConfigurationNode(IACNode serviceConfigurationNode)
        {
            // The child is disposed after RetentionCount has been copied into the result.
            using (var extendedOptionsNode =
                   serviceConfigurationNode.GetChildByName(NodeNames.Service.ErrorHandlingConfiguration.Name))
            {
                var result = new ErrorHandlingConfiguration(
                    extendedOptionsNode.GetAttributeInt32(NodeNames.Service.ErrorHandlingConfiguration.RetentionCount));

                return result;
            }
        }
    }
}
