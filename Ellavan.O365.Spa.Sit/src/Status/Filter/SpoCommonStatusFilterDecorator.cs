/*
 * Decorates an ISpoCommonStatus so that each container status it hands out is itself wrapped in a
 * filtering SpoContainerStatusFilterDecorator, using the container filter for the same id.
 */
using Ellavan.Spa.Common.Sit.StatusStorage;

namespace Ellavan.O365.Spa.Sit.Status.Filter
{
    internal class SpoCommonStatusFilterDecorator : BaseCommonStatusFilterDecorator, ISpoCommonStatus
    {
        private readonly ISpoCommonStatus _commonStatus;
        private readonly ISpoStateInTimeLogEventFilter _stateInTimeLogEventFilter;

        public SpoCommonStatusFilterDecorator(ISpoCommonStatus commonStatus,
            ISpoStateInTimeLogEventFilter stateInTimeLogEventFilter)
            : base(commonStatus, stateInTimeLogEventFilter)
        {
            _commonStatus = commonStatus;
            _stateInTimeLogEventFilter = stateInTimeLogEventFilter;
        }

        /// <summary>
        /// A new decorator is built on every call, and the container filter is looked up again by
        /// listId each time.
        /// </summary>
        public ISpoContainerStatus GetSpoContainerStatus(System.Guid listId)
        {
            var spoContainerStatus = _commonStatus.GetSpoContainerStatus(listId);

            return new SpoContainerStatusFilterDecorator(spoContainerStatus,
                _stateInTimeLogEventFilter.GetSpoContainerLogEventFilter(listId));
        }

        /// <summary>
        /// This explicit ICommonStatus implementation sends generic callers through the same
        /// wrapping, using scannerId as the list id.
        /// </summary>
        IContainerStatus ICommonStatus.GetContainerStatus(System.Guid scannerId)
        {
            return GetSpoContainerStatus(scannerId);
        }
    }
}
