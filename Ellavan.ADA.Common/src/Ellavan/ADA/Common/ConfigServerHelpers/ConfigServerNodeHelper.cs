using System;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;

namespace Ellavan.ADA.Common.ConfigServerHelpers
{
    /// <summary>
    /// Written from its callers (SitRetentionManager, MembershipToNodeConverter): node helpers of
    /// this assembly for the configuration store.
    /// </summary>
    public static class ConfigServerNodeHelper
    {
        /// <summary>A new root node named by the id.</summary>
        public static IACNode CreateRootNode(Guid id)
        {
            return ACNodeFactory.CreateNode(id.ToString());
        }

        /// <summary>
        /// The configuration node of the managed object (monitoring plan) with this id, or null when
        /// the store no longer holds it.
        /// </summary>
        public static IACNode cnt(IConfigServer configServer, Guid managedObjectId)
        {
            return configServer.RetrieveByPathIfExists(string.Format(ConfigServerNames.ContainerConstrustedPath, managedObjectId.ToString()));
        }
    }
}
