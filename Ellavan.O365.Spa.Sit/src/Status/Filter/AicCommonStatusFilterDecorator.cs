/*
 * Extends the filtering base decorator with container lookups, so that a container status obtained
 * through it is wrapped together with the container filter for the same Guid.
 */
namespace Ellavan.O365.Spa.Sit.Status.Filter
{
    using System;

    using Ellavan.Spa.Common.Sit.StatusStorage;

    /// <summary>
    /// Состояния архивирования информации о безопасности.
    /// </summary>
    internal class AicCommonStatusFilterDecorator : BaseCommonStatusFilterDecorator, ICommonStatus
    {
        /// <summary>
        /// Kept here as well because the base class holds its copies privately.
        /// </summary>
        private readonly ICommonStatus _commonStatus;
        private readonly IStateInTimeLogEventFilter _stateInTimeLogEventFilter;

        public AicCommonStatusFilterDecorator(ICommonStatus commonStatus, IStateInTimeLogEventFilter stateInTimeLogEventFilter) : base(commonStatus, stateInTimeLogEventFilter)
        {
            _commonStatus = commonStatus;
            _stateInTimeLogEventFilter = stateInTimeLogEventFilter;
        }

        public IContainerStatus GetContainerStatus(Guid containerGuid)
        {
            // The unfiltered status is fetched from the wrapped object first; the filter is then
            // looked up separately by the same Guid.
            var containerStatus = _commonStatus.GetContainerStatus(containerGuid);
            return new AicContainerStatusFilterDecorator(containerStatus, _stateInTimeLogEventFilter.GetContainerLogEventFilter(containerGuid));
        }
    }
}
