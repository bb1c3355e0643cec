using Ellavan.Common.Sit.OperationService;

namespace Ellavan.Common.Sit.Manager.Log.Proxy.Cancel
{
    /// <summary>
    /// Written for this build from CancelLog, which wraps the item, container and root master logs
    /// in it: the concrete form of MasterOperationServiceLogCancelProxyBase.
    /// </summary>
    internal class MasterOperationServiceLogCancelProxy : MasterOperationServiceLogCancelProxyBase<MasterOperationService.ILog>
    {
        public MasterOperationServiceLogCancelProxy(MasterOperationService.ILog target)
            : base(target)
        {
        }
    }
}
