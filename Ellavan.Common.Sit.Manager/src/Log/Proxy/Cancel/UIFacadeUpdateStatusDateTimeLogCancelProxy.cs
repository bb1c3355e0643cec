/*
 * Wraps the log for status date-time updates but adds no cancellation handling. Every call,
 * including UpdatingStatusDateTimeFailed with any exception, is forwarded unchanged to the wrapped
 * log.
 */
namespace Ellavan.Common.Sit.Manager.Log.Proxy.Cancel
{
    using System;

    using Ellavan.Common.Sit.UI.StateInTimeCommand.Writer;

    internal class UIFacadeUpdateStatusDateTimeLogCancelProxy : IUpdateStatusDateTimeLog
    {
        private readonly IUpdateStatusDateTimeLog target;

        public UIFacadeUpdateStatusDateTimeLogCancelProxy(IUpdateStatusDateTimeLog target)
        {
            this.target = target ?? throw new ArgumentNullException(nameof(target));
        }

        public void UpdatingStatusDateTimeFailed(Exception ex)
        {
            // Unlike the other proxies here, this one passes an OperationCanceledException to the
            // target instead of throwing.
            this.target.UpdatingStatusDateTimeFailed(ex);
        }

        public void UpdatingStatusDateTimeStarted()
        {
            this.target.UpdatingStatusDateTimeStarted();
        }

        public void UpdatingStatusDateTimeSucceded()
        {
            this.target.UpdatingStatusDateTimeSucceded();
        }

        public void UpdatingStatusDateTimeCanceled()
        {
            this.target.UpdatingStatusDateTimeCanceled();
        }
    }
}
