using Ellavan.AuditCore;
using System;

namespace Ellavan.Common.Sit.Configuration.RawConfigurationData
{
    /// <summary>
    /// Owns both nodes: Dispose disposes each one that implements IDisposable, so keep the nodes
    /// out of use after it.
    /// </summary>
    public class ItemAndContainerNodesPair: IDisposable
    {
        #region Constructor

        public ItemAndContainerNodesPair(IACNode containerNode, IACNode itemNode)
        {
            this.containerNode = containerNode;
            this.itemNode = itemNode;
        }
        #endregion
        #region Properties

        public IACNode ContainerNode => containerNode;

        public IACNode ItemNode => itemNode;
        #endregion
        
        #region Private fields

        private readonly IACNode containerNode;
        private readonly IACNode itemNode;
        #endregion
        
        #region IDisposable

        /// <summary>
        /// Nodes that don't implement IDisposable are skipped; a null node is skipped too.
        /// </summary>
        public void Dispose()
        {
            (ContainerNode as IDisposable)?.Dispose();
            (ItemNode as IDisposable)?.Dispose();
        }
        #endregion
    }
}
