/*
 * Reads settings from the MetaStore child of the node it wraps, looking that child up once in the
 * constructor. Only ActivityRecordCount has a fallback, returning 10 when the child is absent; the
 * retry getters read the child directly, so they need it to exist.
 */
using System;
using Ellavan.AuditCore;

namespace Ellavan.UAVR.ConfigurationModel
{
    public class MetaStoreSettings : IACNodeCompatible, IDisposable

    {
        private IACNode settingsNode;
        private IACNode metaStoreNode;

        public MetaStoreSettings(IACNode node)
        {
            settingsNode = node;
            LoadMetaStoreNode();
        }

        private void LoadMetaStoreNode()
        {
            // Looked up only once, so this wrapper does not see a MetaStore child added after
            // construction.
            metaStoreNode = settingsNode.GetChildByName("MetaStore");
        }

        public int ActivityRecordCount
        {
            get
            {
                if (metaStoreNode == null)
                {
                    return 10;
                }

                return metaStoreNode.GetAttributeInt32("ActivityRecordCount");
            }
        }

        public int AuditArchiveCopyRetryCount
        {
            get { return metaStoreNode.GetAttributeInt32("AuditArchiveCopyRetryCount"); }
        }

        public int AuditArchiveCopyRetryDelayMilliseconds
        {
            get { return metaStoreNode.GetAttributeInt32("AuditArchiveCopyRetryDelayMilliseconds"); }
        }

        public int AuditArchiveCopyRetryDelayMultiplier
        {
            get { return metaStoreNode.GetAttributeInt32("AuditArchiveCopyRetryDelayMultiplier"); }
        }

        /// <summary>
        /// Returns a clone of the parent settings node, not of the MetaStore child.
        /// </summary>
        public IACNode GetNode()
        {
            return settingsNode.CloneNode(true);
        }

        /// <summary>
        /// Disposes the child it looked up and then the parent it was given.
        /// </summary>
        public void Dispose()
        {
            if (metaStoreNode != null)
            {
                metaStoreNode.Dispose();
            }

            if (settingsNode != null)
            {
                settingsNode.Dispose();
            }
        }
    }
}
