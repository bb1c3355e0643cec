/*
 * Forwards every IConfigurationRootNode call unchanged to a target that can be swapped at any time
 * through SetTarget. Holders of this wrapper keep one reference while the underlying root node is
 * replaced. SetTarget must run before any other member, since until then target is null and every
 * call would throw NullReferenceException. When isOwnTarget is true, the wrapper disposes a target
 * when it is replaced and again in Dispose.
 */
using System.Collections.Generic;

using Ellavan.AuditCore;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    public class ConfigurationRootNodeContainerWrapper : IConfigurationRootNode
    {
        private readonly bool isOwnTarget;
        private IConfigurationRootNode target;

        public ConfigurationRootNodeContainerWrapper(bool isOwnTarget)
        {
            this.isOwnTarget = isOwnTarget;
        }

        /// <summary>
        /// An owned previous target is disposed before the new one takes its place. Passing null
        /// leaves the wrapper unusable until another target is set.
        /// </summary>
        public void SetTarget(IConfigurationRootNode target)
        {
            if (this.isOwnTarget && this.target != null)
                this.target.Dispose();

            this.target = target;
        }


        public IACNode GetCollectorsMetaInformationNode()
        {
            return this.target.GetCollectorsMetaInformationNode();
        }

        public IACNode GetCommonSettingsNode()
        {
            return this.target.GetCommonSettingsNode();
        }

        public IACNode GetCommonCollectorSettingsNode()
        {
            return this.target.GetCommonCollectorSettingsNode();
        }

        public IACNode GetCollectorSettingsNode(string collectorId)
        {
            return this.target.GetCollectorSettingsNode(collectorId);
        }

        public IACNode GetUsageStatisticsSettingsNode()
        {
            return this.target.GetUsageStatisticsSettingsNode();
        }

        public IACNode GetManagedObjectNode(string managedObjectId)
        {
            return this.target.GetManagedObjectNode(managedObjectId);
        }

        public IACNode GetManagedObjectRootNode()
        {
            return this.target.GetManagedObjectRootNode();
        }

        public ICollection<IACNode> GetManagedObjectNodes()
        {
            return this.target.GetManagedObjectNodes();
        }

        /// <summary>
        /// Leaves target in place; the only work here is disposing an owned target.
        /// </summary>
        public void Dispose()
        {
            if (this.isOwnTarget)
                this.target.Dispose();
        }

        public IACNode GetCollectorMetaInformationNode(string collectorId)
        {
            return this.target.GetCollectorMetaInformationNode(collectorId);
        }

        public IACNode GetCollectorMetaInformationNode()
        {
            return this.target.GetCollectorMetaInformationNode();
        }
    }
}
