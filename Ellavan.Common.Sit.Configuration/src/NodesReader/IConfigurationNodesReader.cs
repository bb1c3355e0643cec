using Ellavan.AuditCore;
using System.Collections.Generic;

namespace Ellavan.Common.Sit.Configuration.NodesReader
{
    public interface IConfigurationNodesReader
    {
        /// <summary>
        /// Top of the configuration node tree; the other getters return nodes beneath it.
        /// </summary>
        IACNode GetRootNode();

        IACNode GetCommonSettingsNode();

        ICollection<IACNode> GetContainerNodes();

        /// <summary>
        /// Item nodes can be looked up either by a managed object identifier or by the container
        /// node itself.
        /// </summary>
        ICollection<IACNode> GetItemNodes(string managedObjectId);

        ICollection<IACNode> GetItemNodes(IACNode containerNode);

        /// <summary>
        /// Node holding collector settings, kept separate from the container and item nodes.
        /// </summary>
        IACNode GetCollectorsNode();

        /// <summary> Возвращает ноду <see cref="ManagedObject.Container"/>, к которой принадлежит указанная нода item-а. 
        /// Или ноду <see cref="ManagedObject.InstanceInfo"/>, если указанная нода из neo-архива (файлового/озерного). </summary>
        /// <param name="itemNode"> Нода item-а или Любая нода его дочернего объекта. </param>
        IACNode GetContainerNodeFromItemNode(IACNode itemNode);
    }
}
