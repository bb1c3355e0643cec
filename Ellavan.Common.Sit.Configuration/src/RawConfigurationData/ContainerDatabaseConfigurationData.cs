using Ellavan.AuditCore;
using Ellavan.Common.Sit.Database.Configuration;

namespace Ellavan.Common.Sit.Configuration.RawConfigurationData
{
    /// <summary>
    /// Connection settings of the common database, paired with one container node for that
    /// container's database configuration.
    /// </summary>
    public class ContainerDatabaseConfigurationData
    {
        #region Constructor

        public ContainerDatabaseConfigurationData(ConnectionConfiguration commonDatabaseConnectionConfiguration, IACNode containerNode)
        {
            // Both arguments are checked at construction, so the properties are never null
            // afterwards.
            this.commonDatabaseConnectionConfiguration = Throw.IfNullElseReturn(commonDatabaseConnectionConfiguration, global::v.cv(632062886));
            this.containerNode = Throw.IfNullElseReturn(containerNode, global::v.cv(632062922));
        }
        #endregion
        #region Properties
        public ConnectionConfiguration CommonDatabaseConnectionConfiguration => commonDatabaseConnectionConfiguration;

        public IACNode ContainerNode => containerNode;
        #endregion
        
        #region Private fields

        private readonly ConnectionConfiguration commonDatabaseConnectionConfiguration;
        private readonly IACNode containerNode;
        #endregion
    }
}
