/*
 * Adds filtering for the classification failure calls of ISpoContainerStatus on top of the
 * container filtering inherited from the base decorator.
 */
using Ellavan.Spa.Common.Core.Configurations;

namespace Ellavan.O365.Spa.Sit.Status.Filter
{
    internal class SpoContainerStatusFilterDecorator : BaseContainerStatusFilterDecorator, ISpoContainerStatus
    {
        /// <summary>
        /// The base class holds these same objects privately under their general types, which lack
        /// the classification members, so they are kept here under their Spo-typed interfaces.
        /// </summary>
        private readonly ISpoContainerStatus _spoContainerStatus;
        private readonly ISpoStateInTimeContainerLogEventFilter _stateInTimeContainerLogEventFilter;

        public SpoContainerStatusFilterDecorator(ISpoContainerStatus spoContainerStatus,
            ISpoStateInTimeContainerLogEventFilter stateInTimeContainerLogEventFilter)
            : base(spoContainerStatus, stateInTimeContainerLogEventFilter)
        {
            _spoContainerStatus = spoContainerStatus;
            _stateInTimeContainerLogEventFilter = stateInTimeContainerLogEventFilter;
        }

        public void AddClassificationContainerFailed(System.Exception exception)
        {
            if (!_stateInTimeContainerLogEventFilter.IsClassificationContainerFailedFiltered())
            {
                _spoContainerStatus.AddClassificationContainerFailed(exception);
            }
        }

        /// <summary>
        /// This is filtered by the container-wide classification item check. The hostItemKey is
        /// forwarded but never given to the filter, so one setting covers every item and also the
        /// overload without a key.
        /// </summary>
        public void AddClassificationItemFailed(System.Exception exception, HostItemKey hostItemKey)
        {
            if (!_stateInTimeContainerLogEventFilter.IsClassificationItemFailedFiltered())
            {
                _spoContainerStatus.AddClassificationItemFailed(exception, hostItemKey);
            }
        }

        public void AddClassificationItemFailed(System.Exception exception)
        {
            if (!_stateInTimeContainerLogEventFilter.IsClassificationItemFailedFiltered())
            {
                _spoContainerStatus.AddClassificationItemFailed(exception);
            }
        }
    }
}
