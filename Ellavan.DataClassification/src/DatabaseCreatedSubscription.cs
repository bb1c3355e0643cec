/*
 * Raises change events for the database settings node only when the base class would raise one and
 * the node's database-created attribute is true.
 */
using Ellavan.AuditCore;
using Ellavan.CommonAPI.Interfaces;

namespace Ellavan.DataClassification
{
    public class DatabaseCreatedSubscription : ConfigurationSubscriptionBase
    {
        /// <summary>
        /// Watches the service's database settings node, whose Enabled attribute tells that the
        /// classification database has been created.
        /// </summary>
        public DatabaseCreatedSubscription(ILogWriter logWriter)
            : base(ConfigStorePaths.DdcDatabaseSettingsNodePath, logWriter)
        {
        }

        protected override bool ShouldRaiseEvent(IConfigServerSubscription subscription, bool bInitialData,
            ISubscribeModification subscriptionModification)
        {
            // The modified node is read only after the base check passes; a false attribute
            // suppresses the event even when the base accepts it.
            if (base.ShouldRaiseEvent(subscription, bInitialData, subscriptionModification))
                return GetDatabaseCreated(subscriptionModification.ModifiedData);
            return false;
        }

        private bool GetDatabaseCreated(IACNode dbCreatedNode)
        {
            return dbCreatedNode.GetAttributeBool(ConfigStorePaths.DatabaseCreatedAttribute);
        }
    }
}
