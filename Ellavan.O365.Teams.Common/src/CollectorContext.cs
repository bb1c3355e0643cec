using System;
using Ellavan.O365.Teams.Common.Logging.HealthLog;
using Ellavan.O365.Teams.Common.Status;

namespace Ellavan.O365.Teams.Common
{
    /// <summary>
    /// Collector context
    /// </summary>
    public class CollectorContext
    {
        /// <summary>
        /// Both flags default to false; a run counts as forced or sensitive-information enabled
        /// only when a caller sets them.
        /// </summary>
        private bool isForcedRun = false;
        private bool isSitEnabled = false;
        /// <summary>
        /// No default is given, so the plan id, name and folder stay null until assigned.
        /// </summary>
        private string monitoringPlanId;
        private string monitoringPlanName;
        private string monitoringPlanWorkingFolder;
        /// <summary>
        /// Left null until assigned; callers must set the updater and health log before use.
        /// </summary>
        private StatusUpdater statusUpdater;
        private IHealthLog healthLog;
        /// <summary>
        /// Defaults to CancellationToken.None, so a context whose token is never set cannot be
        /// cancelled.
        /// </summary>
        private System.Threading.CancellationToken cancellationToken;
        /// <summary>
        /// Set once when the context is built, in UTC, so every item of one run shares the same
        /// timestamp unless a caller overwrites it.
        /// </summary>
        private DateTime creationTime = DateTime.UtcNow;
        /// <summary>
        /// Starts empty rather than null, so it can be appended to a logger name without a null
        /// check.
        /// </summary>
        private string loggerNameAppendix = string.Empty;

        /// <summary>
        /// Audit data creation time
        /// </summary>
        /// <value>The creation time.</value>
        public DateTime CreationTime { get => creationTime; set => creationTime = value; }
        /// <summary>
        /// Gets a value indicating whether this instance is forced run.
        /// </summary>
        /// <value><c>true</c> if this instance is forced run; otherwise, <c>false</c>.</value>
        public bool IsForcedRun { get => isForcedRun; set => isForcedRun = value; }
        /// <summary>
        /// Gets a value indicating whether this instance is SIT sites collector.
        /// </summary>
        /// <value><c>true</c> if this instance is SIT sites collector; otherwise, <c>false</c>.</value>
        public bool IsSitEnabled { get => isSitEnabled; set => isSitEnabled = value; }
        /// <summary>
        /// Id of the monitoring plan in XAC
        /// </summary>
        /// <value>The identifier of the monitoring plan.</value>
        public string MonitoringPlanId { get => monitoringPlanId; set => monitoringPlanId = value; }
        /// <summary>
        /// Gets or sets the name of the monitoring plan.
        /// </summary>
        /// <value>The name of the monitoring plan.</value>
        public string MonitoringPlanName { get => monitoringPlanName; set => monitoringPlanName = value; }
        /// <summary>
        /// Gets or sets the monitoring plan working folder.
        /// </summary>
        /// <value>The monitoring plan working folder.</value>
        public string MonitoringPlanWorkingFolder { get => monitoringPlanWorkingFolder; set => monitoringPlanWorkingFolder = value; }
        /// <summary>
        /// Status tracking interface.
        /// </summary>
        /// <value>The status updater.</value>
        public StatusUpdater StatusUpdater { get => statusUpdater; set => statusUpdater = value; }
        /// <summary>
        /// Health check logger.
        /// </summary>
        /// <value>The health log.</value>
        public IHealthLog HealthLog { get => healthLog; set => healthLog = value; }
        /// <summary>
        /// Cancellation token to halt process.
        /// </summary>
        /// <value>
        /// The cancellation token.
        /// </value>
        public System.Threading.CancellationToken CancellationToken { get => cancellationToken; set => cancellationToken = value; }
        /// <summary>
        /// Gets the logger name appendix.
        /// </summary>
        public string LoggerNameAppendix { get => loggerNameAppendix; set => loggerNameAppendix = value; } 
    }
}
