// Part of Ellavan.AuditCore, missing from the tree and written from its callers (158
// ConfigurationHelper): Store without a mode.
namespace Ellavan.AuditCore
{
    public static class ConfigServerExtensions
    {
        /// <summary>Stores the node in the default way: merged over what stands, missing ancestors created.</summary>
        public static void Store(this IConfigServer configServer, IACNode node)
        {
            configServer.Store(node, EnumStoreMode.CreatePath);
        }
    }
}
