/*
 * Minimal view of a managed object: its name and a separate display name.
 */
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.Configurations.Nodes.Helpers;
using Ellavan.AuditCore;

namespace Ellavan.Spa.Common.Core
{
   public interface IManagedObject
    {
        string Name { get; }
        string DisplayName { get; }

    }
}
