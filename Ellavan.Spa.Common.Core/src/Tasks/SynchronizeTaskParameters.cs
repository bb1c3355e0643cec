/*
 * Immutable bundle of what one synchronization run needs: the job delegate, a factory for its
 * health provider, and the force and summary-report flags. SynchronizeTaskManager.RunTaskCore
 * reads these values when it runs the job.
 */
namespace Ellavan.Spa.Common.Core.Tasks
{
    public class SynchronizeTaskParameters
    {
        #region Private Fields
        private readonly SynchronizationTaskAction task;

        private readonly ICreationPolicy<HealthProviderProxy> healthProviderFactory;

        private readonly bool isForce;
        private readonly bool isSummaryReport;
        #endregion

        #region Constructor
        /// <summary>
        /// Arguments are stored without validation, so a null task or factory fails only later,
        /// when RunTaskCore invokes or dereferences it.
        /// </summary>
        public SynchronizeTaskParameters(SynchronizationTaskAction task, ICreationPolicy<HealthProviderProxy> healthProviderFactory, bool isForce, bool isSummaryReport)
        {
            this.task = task;
            this.healthProviderFactory = healthProviderFactory;
            this.isForce = isForce;
            this.isSummaryReport = isSummaryReport;
        }
        #endregion property

        #region Properties
        public SynchronizationTaskAction Task
            => this.task;

        public ICreationPolicy<HealthProviderProxy> HealthProviderFactory
            => this.healthProviderFactory;

        public bool IsForce
            => this.isForce;

        public bool IsSummaryReport => this.isSummaryReport;
        #endregion
    }
}
