/*
 * Carries what the Ixdevo data collection needs: a data classification receiver manager, the
 * monitoring plan id and three callbacks. The callbacks update configuration, start receiving, and
 * log classification errors. All values are stored exactly as passed, with no null checks, so a
 * null callback shows up only when it is invoked.
 */
using System;

using Ellavan.O365.Spa.DataClassification;
using Ellavan.Spa.Common.Sit.Task;

namespace Ellavan.O365.Spa.Sit.Container.CollectIxdevoData
{
    internal class Arguments : TaskArguments
    {
        private readonly SitDcReceiverManager _dcReceiverManager;
        private readonly System.Guid _monitoringPlanId;

        /// <summary>
        /// Receives the receiver manager when it is invoked.
        /// </summary>
        private readonly System.Action<SitDcReceiverManager> _updateDccCofiguration;
        private readonly Action _startDcReceiving;
        /// <summary>
        /// Invoked with a flag and the receiver manager. The flag's meaning is decided by whoever
        /// supplies the callback.
        /// </summary>
        private readonly Action<bool, SitDcReceiverManager> _logDataClassificationErrors;

        public Arguments(
            SitDcReceiverManager dcReceiverManager,
            System.Guid monitoringPlanId,
            System.Action<SitDcReceiverManager> updateDccCofiguration,
            Action startDcReceiving,
            Action<bool, SitDcReceiverManager> logDataClassificationErrors)
        {
            _dcReceiverManager = dcReceiverManager;
            _monitoringPlanId = monitoringPlanId;
            _updateDccCofiguration = updateDccCofiguration;
            _startDcReceiving = startDcReceiving;
            _logDataClassificationErrors = logDataClassificationErrors;
        }

        public SitDcReceiverManager DcReceiverManager => _dcReceiverManager;

        public System.Guid MonitoringPlanId => _monitoringPlanId;

        public System.Action<SitDcReceiverManager> UpdateDccCofiguration => _updateDccCofiguration;

        public System.Action StartDcReceiving => _startDcReceiving;

        public Action<bool, SitDcReceiverManager> LogDataClassificationErrors => _logDataClassificationErrors;
    }
}
