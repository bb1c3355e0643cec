/*
 * Writes each failure that CleanUnavailableContainersService reports through its nested ILog as a
 * Warning. It uses the tracer inherited from OperationServiceCoreLogTracer, which also supplies
 * the shared lifecycle and scheduling messages. The per-key methods name the failing container,
 * item or operation key, while the storage, STS and SitStatus methods log only the exception.
 * Every message puts the exception text on its own line after a line break, below the summary.
 */
using System;

using Ellavan.Common.Sit.Tracer;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.OperationService.Keys;

namespace Ellavan.Common.Sit.Manager.Log.Tracer
{
    using static Ellavan.Common.Sit.Manager.OperationService.Common.CleanUnavailableContainersService;
    internal class CleanUnavailableContainersServiceLogTracer : OperationServiceCoreLogTracer, ILog
    {
        public CleanUnavailableContainersServiceLogTracer(ITracer tracer)
            : base(tracer)
        {
        }

        public void CleanContainerStorageFailed(ContainerKey key, Exception ex)
        {
            // The key is rendered through its ToString; a null key or exception formats as empty
            // text rather than throwing.
            tracer.Warning(string.Format("Clenup container storage failed Key = {0}{1}{2}", key, Environment.NewLine, ex));
        }

        public void CleanItemStorageFailed(ItemKey key, Exception ex)
        {
            tracer.Warning(string.Format("Clenup item storage failed Key = {0}{1}{2}", key, Environment.NewLine, ex));
        }

        public void CleanOperationsStorageFailed(OperationKey key, Exception ex)
        {
            tracer.Warning(string.Format("Cleanup operation failed Key = {0}{1}{2}", key, Environment.NewLine, ex));
        }

        public void CleanStorageFailed(Exception ex)
        {
            tracer.Warning(string.Format("Cleanup storage failed {0}{1}", Environment.NewLine, ex));
        }

        public void CleanSTSFailed(Exception ex)
        {
            tracer.Warning(string.Format("Cleanup STS failed {0}{1}", Environment.NewLine, ex));
        }

        public void CleanSitStatusFailed(Exception ex)
        {
            tracer.Warning(string.Format("SitStatus cleanup has failed {0}{1}", Environment.NewLine, ex));
        }
    }
}
