using Ellavan.Common.Sit.OperationService;

namespace Ellavan.Common.Sit.Manager.Log.Proxy.Cancel
{
    /// <summary>
    /// Written for this build from CancelLog, which wraps the log of every service that has only
    /// the core log interface in it; the core events pass through unchanged.
    /// </summary>
    internal class OperationServiceCoreLogCancelProxy : OperationServiceCoreLogProxyBase<OperationServiceCore.ILog>
    {
        public OperationServiceCoreLogCancelProxy(OperationServiceCore.ILog target)
            : base(target)
        {
        }
    }
}
