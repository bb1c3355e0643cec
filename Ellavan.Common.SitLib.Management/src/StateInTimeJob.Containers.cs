// Lost half of StateInTimeJob (the class is partial), written from its caller: the configuration
// of one (container, audited system) pair that GetScopedItems finds.
using System;
using System.Collections.Generic;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

internal sealed partial class StateInTimeJob
{
    private static CommonContainerConfiguration ToContainerConfiguration(KeyValuePair<KeyValuePair<Guid, Guid>, IEnumerable<Guid>> scopedItems)
    {
        return new CommonContainerConfigurationProvider(scopedItems.Key.Key, scopedItems.Key.Value).GetConfiguration();
    }
}
