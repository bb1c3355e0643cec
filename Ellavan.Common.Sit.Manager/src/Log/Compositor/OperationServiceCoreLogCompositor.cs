// The two concrete compositors that CompositorLog builds for services with the plain core log and
// for master services: every event goes to each component.
namespace Ellavan.Common.Sit.Manager.Log.Compositor
{
    using Ellavan.Common.Sit.OperationService;

    internal class OperationServiceCoreLogCompositor : OperationServiceCoreLogCompositorBase<OperationServiceCore.ILog>
    {
        public OperationServiceCoreLogCompositor(params OperationServiceCore.ILog[] components)
            : base(components)
        {
        }
    }

    internal class MasterOperationServiceLogCompositor : MasterOperationServiceLogCompositorBase<MasterOperationService.ILog>
    {
        public MasterOperationServiceLogCompositor(params MasterOperationService.ILog[] components)
            : base(components)
        {
        }
    }
}
