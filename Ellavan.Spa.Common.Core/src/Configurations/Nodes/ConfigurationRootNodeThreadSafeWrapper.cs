/*
 * Puts a lock policy around another IConfigurationRootNode by running each forwarded call inside a
 * using block around an AutoLock built from the supplied ILockPolicy. The AutoLock is created
 * before the target is called and disposed when the block ends, including when the target throws.
 * Only the call itself is inside that block: the node or collection it returns is used by the
 * caller after the AutoLock has been disposed.
 */
using System;
using System.Collections.Generic;

using Ellavan.AuditCore;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    public class ConfigurationRootNodeThreadSafeWrapper : IConfigurationRootNode
    {
        private readonly bool isOwnTarget;
        /// <summary>
        /// Shared by every member; each call builds a new AutoLock from it.
        /// </summary>
        private readonly ILockPolicy lockPolicy;
        private readonly IConfigurationRootNode target;


        /// <summary>
        /// Both target and lockPolicy are required; a null for either throws ArgumentNullException
        /// naming that parameter. isOwnTarget decides whether Dispose disposes the target.
        /// </summary>
        public ConfigurationRootNodeThreadSafeWrapper(IConfigurationRootNode target, ILockPolicy lockPolicy, bool isOwnTarget)
        {
            if (target == null)
                throw new ArgumentNullException("target");

            if (lockPolicy == null)
                throw new ArgumentNullException("lockPolicy");

            this.target = target;
            this.lockPolicy = lockPolicy;
            this.isOwnTarget = isOwnTarget;
        }


        public IACNode GetCollectorsMetaInformationNode()
        {
            using (var autoLock = new AutoLock(this.lockPolicy))
            {
                return this.target.GetCollectorsMetaInformationNode();
            }
        }

        public IACNode GetCommonCollectorSettingsNode()
        {
            using (var autoLock = new AutoLock(this.lockPolicy))
            {
                return this.target.GetCommonCollectorSettingsNode();
            }
        }

        public IACNode GetCollectorSettingsNode(string collectorId)
        {
            using (var autoLock = new AutoLock(this.lockPolicy))
            {
                return this.target.GetCollectorSettingsNode(collectorId);
            }
        }

        public IACNode GetUsageStatisticsSettingsNode()
        {
            using (var autoLock = new AutoLock(this.lockPolicy))
            {
                return this.target.GetUsageStatisticsSettingsNode();
            }
        }

        public IACNode GetCommonSettingsNode()
        {
            using (var autoLock = new AutoLock(this.lockPolicy))
            {
                return this.target.GetCommonSettingsNode();
            }
        }

        public IACNode GetManagedObjectNode(string managedObjectId)
        {
            using (var autoLock = new AutoLock(this.lockPolicy))
            {
                return this.target.GetManagedObjectNode(managedObjectId);
            }
        }

        public IACNode GetManagedObjectRootNode()
        {
            using (var autoLock = new AutoLock(this.lockPolicy))
            {
                return this.target.GetManagedObjectRootNode();
            }
        }

        public ICollection<IACNode> GetManagedObjectNodes()
        {
            using (var autoLock = new AutoLock(this.lockPolicy))
            {
                return this.target.GetManagedObjectNodes();
            }
        }

        /// <summary>
        /// A wrapper that does not own its target does nothing here and creates no AutoLock. An
        /// owned target is disposed inside an AutoLock like the forwarded calls. No flag is kept,
        /// so each Dispose call disposes the owned target again.
        /// </summary>
        public void Dispose()
        {
            if (this.isOwnTarget)
            {
                using (var autoLock = new AutoLock(this.lockPolicy))
                {
                    this.target.Dispose();
                }
            }
        }


        public IACNode GetCollectorMetaInformationNode(string collectorId)
        {
            using (var autoLock = new AutoLock(this.lockPolicy))
            {
                return this.target.GetCollectorMetaInformationNode(collectorId);
            }
        }

        /// <summary>
        /// The parameterless overload is forwarded directly rather than through this wrapper's id
        /// overload, so each call creates exactly one AutoLock.
        /// </summary>
        public IACNode GetCollectorMetaInformationNode()
        {
            using (var autoLock = new AutoLock(this.lockPolicy))
            {
                return this.target.GetCollectorMetaInformationNode();
            }
        }
    }
}
