using Ellavan.AuditCore;

namespace Ellavan.Common.Sit.Configuration.RawConfigurationData
{
    /// <summary>
    /// A container node with the retention period that goes with it.
    /// </summary>
    public class ContainerConfigurationRawData
    {
        #region Constructor

        public ContainerConfigurationRawData(IACNode containerNode, int retentionPeriodForAuditedData)
        {
            this.containerNode = containerNode;
            RetentionPeriodForAuditedData = retentionPeriodForAuditedData;
        }
        #endregion
        #region Properties

        public IACNode ContainerNode => containerNode;

        /// <summary>
        /// A public mutable field, unlike the read-only node, so callers can overwrite the
        /// retention after construction.
        /// </summary>
        public int RetentionPeriodForAuditedData;
        #endregion
        
        #region Private fields

        private readonly IACNode containerNode;
        #endregion
    }
}
