using Ellavan.AuditCore;
using System.Collections.Generic;

namespace Ellavan.Common.Sit.Configuration.RawConfigurationData
{
    /// <summary>
    /// Common node plus all container nodes; the collection is kept by reference, not copied, and
    /// neither value is checked for null.
    /// </summary>
    public class CommonAndContainersNodesPair
    {
        #region Constructor

        public CommonAndContainersNodesPair(IACNode commonNode, ICollection<IACNode> containerNodes)
        {
            this.commonNode = commonNode;
            this.containerNodes = containerNodes;
        }
        #endregion
        #region Properties

        public IACNode CommonNode => commonNode;

        public ICollection<IACNode> ContainerNodes => containerNodes;
        #endregion
        
        #region Private fields

        private readonly IACNode commonNode;
        private readonly ICollection<IACNode> containerNodes;
        #endregion
    }
}
