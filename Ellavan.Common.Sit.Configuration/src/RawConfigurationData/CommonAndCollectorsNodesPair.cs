using Ellavan.AuditCore;

namespace Ellavan.Common.Sit.Configuration.RawConfigurationData
{
    /// <summary>
    /// Holds the common node together with the collectors node so both can be passed as one
    /// argument; either may be null, since nothing is checked.
    /// </summary>
    public class CommonAndCollectorsNodesPair
    {
        #region Constructor

        public CommonAndCollectorsNodesPair(IACNode commonNode, IACNode collectorsNode)
        {
            this.commonNode = commonNode;
            this.collectorsNode = collectorsNode;
        }
        #endregion
        #region Properties

        public IACNode CommonNode => commonNode;

        public IACNode CollectorsNode => collectorsNode;
        #endregion
        
        #region Private fields

        private readonly IACNode commonNode;
        private readonly IACNode collectorsNode;
        #endregion
    }
}
