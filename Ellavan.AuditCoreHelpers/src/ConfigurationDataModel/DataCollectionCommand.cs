/*
 * Carries a command name together with a container name and an audited system Guid.
 */
using System;

namespace Ellavan.AuditCoreHelpers.ConfigurationDataModel
{
    public class DataCollectionCommand
    {
        public string Name { get; set; }

        public string Container { get; set; }

        public Guid AuditedSystem { get; set; }
    }
}
