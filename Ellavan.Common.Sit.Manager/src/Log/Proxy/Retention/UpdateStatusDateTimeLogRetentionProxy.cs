// Written from RetentionLog, its only caller: a failed status date/time update reaches the wrapped
// log only once the retention executor lets it through; a successful one resets the count.
namespace Ellavan.Common.Sit.Manager.Log.Proxy.Retention
{
    using System;

    using Ellavan.Common.Sit.RetentionExecutor;
    using Ellavan.Common.Sit.UI.StateInTimeCommand.Writer;

    internal class UpdateStatusDateTimeLogRetentionProxy : IUpdateStatusDateTimeLog
    {
        private readonly IUpdateStatusDateTimeLog target;
        private readonly IRetentionExecutor retentionExecutor;

        public UpdateStatusDateTimeLogRetentionProxy(IUpdateStatusDateTimeLog target, IRetentionExecutor retentionExecutor)
        {
            this.target = target ?? throw new ArgumentNullException(nameof(target));
            this.retentionExecutor = retentionExecutor ?? throw new ArgumentNullException(nameof(retentionExecutor));
        }

        public void UpdatingStatusDateTimeFailed(Exception ex)
        {
            this.retentionExecutor.ExecuteIfRetentionExceeded(() => this.target.UpdatingStatusDateTimeFailed(ex));
        }

        public void UpdatingStatusDateTimeStarted()
        {
            this.target.UpdatingStatusDateTimeStarted();
        }

        public void UpdatingStatusDateTimeSucceded()
        {
            this.retentionExecutor.ResetRetentionState();
            this.target.UpdatingStatusDateTimeSucceded();
        }

        public void UpdatingStatusDateTimeCanceled()
        {
            this.target.UpdatingStatusDateTimeCanceled();
        }
    }
}
