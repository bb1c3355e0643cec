// Written from its caller (147 ConfigurationExtractorParameters): the names of the on-premises Spa
// collector's settings nodes themselves, beside their children in SpaCoreNodes(.Sit).cs. Each name
// is its class name, as there.
namespace Ellavan.Spa.Core.Configurations.Interfaces.Nodes
{
    public static partial class AuditedSystems
    {
        public static partial class SpaCollectorNode
        {
            public static partial class SPAConfiguration
            {
                public static readonly string Name = "SPAConfiguration";
            }

            public static partial class ScopeItems
            {
                public static partial class Item
                {
                    public static partial class SPAConfiguration
                    {
                        public static readonly string Name = "SPAConfiguration";
                    }
                }
            }
        }
    }
}
