/*
 * Finds the configuration node of one managed object two levels below the collectors settings
 * root. The first level is the child named by the audited system's GUID string and the second is
 * that child's child named by the managed object's GUID string, each obtained through
 * ConfigServerNodeHelper.GetOrCreateChild. The walk runs on the first read of Node, and its result
 * is kept for later reads.
 */
using System;
using Ellavan.AuditCore;

namespace Ellavan.AuditCoreHelpers
{
    public class CollectorsNodeProvider
    {
        #region Constructors

        public CollectorsNodeProvider(IConfigServer configServer, Guid auditedSystemId, Guid managedObjectId)
        {
            _configServer = configServer;
            _auditedSystemId = auditedSystemId;
            _managedObjectId = managedObjectId;
        }

        #endregion
        #region Properties

        public IACNode Node
        {
            get
            {
                // Only a null field triggers the walk, so a null result is not remembered and the
                // next read walks the tree again.
                if (_collectorNode == null)
                {
                    var rootNode = _configServer.RetrieveByPath(ConfigServerHelpers.ConfigServerNames.CollectorsSettingsPath);
                    // Guid.ToString() uses the default hyphenated lowercase form, so child names
                    // look like "00000000-0000-0000-0000-000000000000".
                    var auditedSystemNode = ConfigServerNodeHelper.GetOrCreateChild(rootNode, _auditedSystemId.ToString());
                    _collectorNode = ConfigServerNodeHelper.GetOrCreateChild(auditedSystemNode, _managedObjectId.ToString());
                }
                return _collectorNode;
            }
        }

        #endregion
        #region Fields

        private IConfigServer _configServer;

        private readonly Guid _auditedSystemId;

        private readonly Guid _managedObjectId;

        private IACNode _collectorNode;

        #endregion
    }
}
