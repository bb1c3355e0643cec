/*
 * Holds the parameters shared by the command types: an opaque byte-array cookie, a monitoring plan
 * id, a scope item id, a batch size and a container configuration. Readers build an instance or a
 * subclass from an incoming command, and handlers read from it. No field is checked on assignment,
 * so null, empty Guid or non-positive values pass through unchanged.
 */
using System;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.O365.AzureStateInTimeDataProvider.CoreTransport
{
    public class CommonCommand
    {
        private byte[] cookie;
        private Guid monitoringPlanId;
        private Guid scopeItemId;
        /// <summary>
        /// Stays 1000 unless a caller assigns BatchSize.
        /// </summary>
        private int batchSize = 1000;
        private CommonContainerConfiguration commonContainerConfiguration;

        public CommonCommand()
        {
        }

        public byte[] Cookie
        {
            get { return this.cookie; }
            set { cookie = value; }
        }

        public Guid MonitoringPlan
        {
            get { return this.monitoringPlanId; }
            set { this.monitoringPlanId = value; }
        }

        public Guid ScopeItem
        {
            get { return scopeItemId; }
            set { scopeItemId = value; }
        }

        public int BatchSize
        {
            get { return batchSize; }
            set { batchSize = value; }
        }

        public CommonContainerConfiguration CommonContainerConfiguration
        {
            get { return commonContainerConfiguration; }
            set { commonContainerConfiguration = value; }
        }
    }
}
