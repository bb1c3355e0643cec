// Lost half of StateInTimeConfigurator (the class is partial): the emptying of a container list node,
// the same as the lost half written in 025 for the ADA copy of this class.
using Ellavan.AuditCore;

namespace Ellavan.Spa.Common.Sit.Deprecated.StorageAuditConfiguration.StateInTime
{
    public partial class StateInTimeConfigurator
    {
        /// <summary>
        /// Empties a container list node, in hand and in the store, so that the list stored next
        /// holds only the containers given.
        /// </summary>
        private void RemoveAllChildren(IACNode listNode)
        {
            foreach (var child in listNode.Children)
                listNode.RemoveChild(child);
            _configServer.DeleteByParentPath(listNode.Path);
        }
    }
}
