/*
 * Sits in front of another IConfigurationRootNode and keeps every node it fetches. The target is
 * asked only on the first request for a node, and later requests are answered from the wrapper's
 * own fields and dictionaries. Each getter first throws if the wrapper was disposed, then fills
 * the cache from the target when the entry is missing. It hands back the result of ShallowCopy on
 * the cached node rather than the cached instance itself. The cached nodes belong to the wrapper:
 * replacing an entry disposes the old one, and Dispose releases them all, then the target too when
 * isOwnTarget was passed as true.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ellavan.AuditCore;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    public class ConfigurationRootNodeCachingWrapper : IConfigurationRootNode
    {
        #region private fields

        /// <summary>
        /// Set by Dispose and never cleared; once it is true every getter throws
        /// ObjectDisposedException.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// Becomes true after the first GetManagedObjectNodes call loads the full list from the
        /// target. Nothing shown resets it, so later calls list only what is already cached,
        /// including nodes added one at a time through GetManagedObjectNode.
        /// </summary>
        private bool keepOutdated;

        private IACNode commonSettingsNode;

        private IACNode commonCollectorSettingsNode;

        private IACNode collectorMetaInformationNode;
        private IACNode usageStatisticsConnectorSettings;
        private IACNode managedObjectRootNode;

        /// <summary>
        /// Keyed by each node's Name. The collector settings dictionary below is instead keyed by
        /// the requested collector id and can hold null values, which are cached like any other
        /// result.
        /// </summary>
        private readonly IDictionary<string, IACNode> managedObjectNodes;
        private readonly IDictionary<string, IACNode> collectorSettingsNodes;
        private readonly IDictionary<string, IACNode> collectorMetaInformationNodes;

        /// <summary>
        /// When true, Dispose also disposes target; otherwise the caller keeps ownership of it.
        /// </summary>
        private readonly bool isOwnTarget;
        private readonly IConfigurationRootNode target;
        #endregion

        #region ctor
        public ConfigurationRootNodeCachingWrapper(IConfigurationRootNode source, bool isOwnTarget = false)
        {
            if (source == null) throw new ArgumentNullException("source");

            this.target = source;
            this.isOwnTarget = isOwnTarget;
            
            // Each dictionary uses the default case-sensitive string comparison, so ids that
            // differ only in case are cached as separate entries.
            this.managedObjectNodes = new Dictionary<string, IACNode>();
            this.collectorSettingsNodes = new Dictionary<string, IACNode>();
            this.collectorMetaInformationNodes = new Dictionary<string, IACNode>();
        }
        #endregion

        #region IConfigurationRootNode

        public IACNode GetCommonSettingsNode()
        {
            ThrowIfDisposed();

            if (this.commonSettingsNode == null)
            {
                this.commonSettingsNode = this.target.GetCommonSettingsNode();
            }

            return this.commonSettingsNode.ShallowCopy();
        }

        public IACNode GetCommonCollectorSettingsNode()
        {
            ThrowIfDisposed();

            // The target's answer is stored in the field, but a null answer leaves the field null.
            // The next call therefore asks the target again, and this call passes null through to
            // the caller.
            var commonCollectorSettingsNode = this.commonCollectorSettingsNode ?? (this.commonCollectorSettingsNode = this.target.GetCommonCollectorSettingsNode());

            return commonCollectorSettingsNode == null ? null : commonCollectorSettingsNode.ShallowCopy();
        }

        public IACNode GetCollectorSettingsNode(string collectorId)
        {
            ThrowIfDisposed();

            // Unlike the single-node fields, a null answer from the target is stored under
            // collectorId. Later calls for the same id then return null at once without another
            // target call, and the ?. below turns that cached null into a null result.
            if (!CollectorSettingsExists(collectorId))
            {
                SetCollectorSettingsNode(this.target.GetCollectorSettingsNode(collectorId), collectorId);
            }

            return GetCollectorSettingsNodeFromCache(collectorId)?.ShallowCopy();
        }

        public IACNode GetUsageStatisticsSettingsNode()
        {
            ThrowIfDisposed();

            var keyParam = this.usageStatisticsConnectorSettings ?? (this.usageStatisticsConnectorSettings = this.target.GetUsageStatisticsSettingsNode());

            return keyParam == null ? null : keyParam.ShallowCopy();
        }

        public IACNode GetCollectorsMetaInformationNode()
        {
            ThrowIfDisposed();

            if (this.collectorMetaInformationNode == null)
                this.collectorMetaInformationNode = this.target.GetCollectorsMetaInformationNode();

            return this.collectorMetaInformationNode.ShallowCopy();
        }

        public IACNode GetManagedObjectNode(string managedObjectId)
        {
            ThrowIfDisposed();

            // The fetched node is stored under its own Name while the read below uses
            // managedObjectId, so the two must be equal for the lookup to find it.
            if (!ManagedObjectExists(managedObjectId))
                SetManagedObjectNode(this.target.GetManagedObjectNode(managedObjectId));

            return GetManagedObjectNodeFromCache(managedObjectId).ShallowCopy();
        }

        public IACNode GetManagedObjectRootNode()
        {
            ThrowIfDisposed();

            var mgtRoot = this.managedObjectRootNode ?? (this.managedObjectRootNode = this.target.GetManagedObjectRootNode());

            return mgtRoot == null ? null : mgtRoot.ShallowCopy();
        }

        public IACNode GetCollectorMetaInformationNode(string collectorId)
        {
            ThrowIfDisposed();

            // Only non-null answers are cached here; a null answer returns null and leaves no
            // entry, so the next call for this id asks the target again. The node is stored under
            // its Name and read back by collectorId, so these must match.
            if (!CollectorMetaInformationExists(collectorId))
            {
                var metaInformationNode = this.target.GetCollectorMetaInformationNode(collectorId);
                if (metaInformationNode == null)
                    return null;

                SetCollectorMetaInformationNode(metaInformationNode);
            }

            return GetCollectorMetaInformationNodeFromCache(collectorId).ShallowCopy();
        }

        /// <summary>
        /// Goes through the caching overload with the fixed name from
        /// SpaCollectorMetaInformationNode, so it shares that overload's cache entry and disposal.
        /// </summary>
        public IACNode GetCollectorMetaInformationNode()
        {
            return this.GetCollectorMetaInformationNode(Ellavan.Spa.Core.Configurations.Interfaces.Nodes.SpaCollectorMetaInformationNode.Name);
        }

        public ICollection<IACNode> GetManagedObjectNodes()
        {
            ThrowIfDisposed();

            // On the first call every node in the target's list goes into the cache. Any node of
            // the same Name fetched earlier by GetManagedObjectNode is replaced and disposed.
            if (!this.keepOutdated)
                PopulateManagedObjectNodes(this.target.GetManagedObjectNodes());

            var moNodes = GetManagedObjectNodesFromCache();

            // ToList builds a new list, so the caller never holds the dictionary's live Values
            // collection.
            return moNodes.Select(p => p.ShallowCopy()).ToList();
        }
        #endregion

        #region IDisposable
        public void Dispose()
        {
            // The disposed flag makes every Dispose call after the first do nothing.
            if (!this.disposed)
            {
                // Cached nodes are released before the target, and only afterwards is the wrapper
                // marked disposed.
                DisposeNodes();
                DisposeTarget();
                this.disposed = true;
            }
        }
        private void DisposeNodes()
        {
            if (this.commonSettingsNode != null) this.commonSettingsNode.Dispose();
            if (this.commonCollectorSettingsNode != null) this.commonCollectorSettingsNode.Dispose();
            if (this.collectorMetaInformationNode != null) this.collectorMetaInformationNode.Dispose();
            if (this.usageStatisticsConnectorSettings != null) this.usageStatisticsConnectorSettings.Dispose();

            Utils.Dispose(this.managedObjectNodes.Values, false);

            // Null values are filtered out because GetCollectorSettingsNode caches null answers
            // from the target.
            Utils.Dispose(this.collectorSettingsNodes.Values.Where(mo => mo != null), false);

            Utils.Dispose(this.collectorMetaInformationNodes.Values, false);
        }
        private void DisposeTarget()
        {
            if (this.isOwnTarget)
                this.target.Dispose();
        }
        #endregion

        #region helpers
        /// <summary>
        /// The ObjectDisposedException is created with no object name.
        /// </summary>
        private void ThrowIfDisposed()
        {
            if (this.disposed)
                throw new ObjectDisposedException(null);
        }

        private bool ManagedObjectExists(string nodeName)
        {
            return this.managedObjectNodes.ContainsKey(nodeName);
        }

        private bool CollectorSettingsExists(string nodeName)
        {
            return this.collectorSettingsNodes.ContainsKey(nodeName);
        }

        private bool CollectorMetaInformationExists(string nodeName)
        {
            return this.collectorMetaInformationNodes.ContainsKey(nodeName);
        }

        private void PopulateManagedObjectNodes(ICollection<IACNode> managedObjectNodes)
        {
            foreach (var node in managedObjectNodes)
            {
                SetManagedObjectNode(node);
            }

            this.keepOutdated = true;
        }

        private void SetManagedObjectNode(IACNode aCNode)
        {
            // An existing entry with the same Name is disposed before being overwritten, so the
            // cache never keeps a replaced node alive. In the shown flow this happens when
            // PopulateManagedObjectNodes meets a name that was cached earlier.
            if (this.managedObjectNodes.ContainsKey(aCNode.Name))
                this.managedObjectNodes[aCNode.Name].Dispose();

            this.managedObjectNodes[aCNode.Name] = aCNode;
        }
        private void SetCollectorSettingsNode(IACNode aCNode, string nodeName)
        {
            if (this.collectorSettingsNodes.ContainsKey(nodeName))
                ((IDisposable)this.collectorSettingsNodes[nodeName])?.Dispose();

            this.collectorSettingsNodes[nodeName] = aCNode;
        }
        private void SetCollectorMetaInformationNode(IACNode aCNode)
        {
            if (this.collectorMetaInformationNodes.ContainsKey(aCNode.Name))
                ((IDisposable)this.collectorMetaInformationNodes[aCNode.Name]).Dispose();

            this.collectorMetaInformationNodes[aCNode.Name] = aCNode;
        }

        private IACNode GetManagedObjectNodeFromCache(string nodeName)
        {
            return this.managedObjectNodes[nodeName];
        }

        private IACNode GetCollectorSettingsNodeFromCache(string nodeName)
        {
            return this.collectorSettingsNodes[nodeName];
        }

        private IACNode GetCollectorMetaInformationNodeFromCache(string nodeName)
        {
            return this.collectorMetaInformationNodes[nodeName];
        }

        /// <summary>
        /// Returns the dictionary's live Values view, not a snapshot; GetManagedObjectNodes copies
        /// it into a list right away.
        /// </summary>
        private ICollection<IACNode> GetManagedObjectNodesFromCache()
        {
            return this.managedObjectNodes.Values;
        }

        #endregion
    }
}
