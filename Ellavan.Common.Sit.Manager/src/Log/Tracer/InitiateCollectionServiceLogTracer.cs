/*
 * Adds Error messages for the failures InitiateCollectionService reports while getting and setting
 * the current initiate date-time. These sit on top of the core operation messages and the tracer
 * inherited from OperationServiceCoreLogTracer. Each message puts the exception text on a new
 * line.
 */
using System;


using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.Tracer;

namespace Ellavan.Common.Sit.Manager.Log.Tracer
{
    using static Ellavan.Common.Sit.Manager.OperationService.Container.InitiateCollectionService;
    internal class InitiateCollectionServiceLogTracer : OperationServiceCoreLogTracer, ILog
    {
        public InitiateCollectionServiceLogTracer(ITracer tracer)
            : base(tracer)
        {
        }

        public void GetCurrentInitiateDateTimeFailed(Exception ex)
        {
            tracer.Error(string.Format("GetCurrentInitiateDateTime initialize has been failed{0}{1}", Environment.NewLine, ex));
        }

        public void SetCurrentInitiateDateTimeFailed(Exception ex)
        {
            tracer.Error(string.Format("SetCurrentInitiateDateTime initialize has been failed{0}{1}", Environment.NewLine, ex));
        }

    }    
}
