using Ellavan.Spa.Common.Sit.StatusStorage;

namespace Ellavan.O365.Spa.Sit.Status.Filter
{
    /// <summary>
    /// Written from its caller (AicCommonStatusFilterDecorator wraps each container's status with
    /// the container's filter): the access information container status, filtered by the base
    /// decorator alone, as it adds no report kinds of its own.
    /// </summary>
    internal class AicContainerStatusFilterDecorator : BaseContainerStatusFilterDecorator
    {
        public AicContainerStatusFilterDecorator(IContainerStatus containerStatus,
            IStateInTimeContainerLogEventFilter stateInTimeContainerLogEventFilter)
            : base(containerStatus, stateInTimeContainerLogEventFilter)
        {
        }
    }
}
