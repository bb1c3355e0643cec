/*
 * Logs, at Error, failures of MasterOperationService when adding, updating or removing a service.
 * Each message names the operation key and puts the exception text on a new line. The core
 * operation messages and the tracer come from OperationServiceCoreLogTracer.
 */
using System;

using static Ellavan.Common.Sit.Manager.OperationService.Container.InitiateCollectionService;

using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.Tracer;
using static Ellavan.Common.Sit.OperationService.MasterOperationService;

namespace Ellavan.Common.Sit.Manager.Log.Tracer
{
    /// <summary>
    /// The interface is written with its full name because two types are imported with using
    /// static, so the short name ILog is not relied on here.
    /// </summary>
    internal class MasterOperationServiceLogTracer : OperationServiceCoreLogTracer, Ellavan.Common.Sit.OperationService.MasterOperationService.ILog
    {
        public MasterOperationServiceLogTracer(ITracer tracer)
            : base(tracer)
        {
        }

        public void AddServiceFailed(OperationKey key, Exception ex)
        {
            tracer.Error(string.Format("AddService operation has been failed (for Operation {0}).{1}{2}", key, Environment.NewLine, ex));
        }

        public void UpdateServiceFailed(OperationKey key, Exception ex)
        {
            tracer.Error(string.Format("UpdateService operation has been failed (for Operation {0}).{1}{2}", key, Environment.NewLine, ex));
        }

        public void RemoveServiceFailed(OperationKey key, Exception ex)
        {
            tracer.Error(string.Format("RemoveService operation has been failed (for Operation {0}).{1}{2}", key, Environment.NewLine, ex));
        }
    }
}
