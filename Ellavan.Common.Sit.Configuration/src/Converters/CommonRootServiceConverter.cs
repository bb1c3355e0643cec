/*
 * Looks up one root service's settings under CommonSettings, SQLASit and Services, using the
 * defaults' Key as the service node name. If any node along that path is absent, the defaults'
 * Value is returned. Otherwise the node is handed to a ServicesExtendedConverter seeded with that
 * same Value.
 */
using Ellavan.Common.Sit.Converter;
using Ellavan.Common.Sit.Configuration.NodesReader;
using System.Collections.Generic;
using Ellavan.Common.Sit.OperationService;
using Ellavan.AuditCore;

namespace Ellavan.Common.Sit.Configuration.Converters
{
    public class CommonRootServiceConverter : IConverter<IACNode, ServiceConfigurationExtended>
    {
        private readonly KeyValuePair<string, ServiceConfigurationExtended> defaults;
        public CommonRootServiceConverter(KeyValuePair<string, ServiceConfigurationExtended> defaults)
        {
            this.defaults = Throw.IfNullElseReturn(defaults, $"{nameof(defaults)} cannot be null.");
        }

        public ServiceConfigurationExtended Convert(IACNode commonNode)
        {
            // commonNode is dereferenced directly and must be non-null; the later steps use ?. so
            // that missing children fall through to the defaults.
            using (IACNode commonSettingsNode = commonNode.CheckChildByName(NodeNames.Root.CommonSettings.SQLASit.Name))
            using (IACNode operationsNode = commonSettingsNode?.CheckChildByName(NodeNames.Root.CommonSettings.SQLASit.Services.Name))
            using (IACNode rootServiceNode = operationsNode?.CheckChildByName(this.defaults.Key))
            {
                return rootServiceNode is null ? this.defaults.Value : new ServicesExtendedConverter(this.defaults.Value).Convert(rootServiceNode);
            }
        }
    }
}
