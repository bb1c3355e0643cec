/*
 * Wraps an IContainerStatus and drops container events that the supplied container log event
 * filter marks as ignored, passing the rest on unchanged. Every Add call asks the filter first and
 * forwards to the wrapped status only when the answer is false. A filtered call simply returns and
 * gives the caller no signal. Container-wide checks take no argument, while item-level checks pass
 * the HostItemKey so the filter can decide per item. Subclasses supply the concrete status and
 * filter through the protected constructor.
 */
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Sit.StatusStorage;

namespace Ellavan.O365.Spa.Sit.Status.Filter
{
    internal abstract class BaseContainerStatusFilterDecorator : IContainerStatus
    {
        /// <summary>
        /// The inner status receives every call the filter lets through. The decorator keeps no
        /// state of its own beyond these two references.
        /// </summary>
        private readonly IContainerStatus _containerStatus;
        private readonly IStateInTimeContainerLogEventFilter _stateInTimeContainerLogEventFilter;

        protected BaseContainerStatusFilterDecorator(IContainerStatus containerStatus,
            IStateInTimeContainerLogEventFilter stateInTimeContainerLogEventFilter)
        {
            _containerStatus = containerStatus;
            _stateInTimeContainerLogEventFilter = stateInTimeContainerLogEventFilter;
        }

        /// <summary>
        /// Clear passes straight through, so a key can be cleared even while the events that would
        /// set it are being suppressed.
        /// </summary>
        public void Clear(string key)
        {
            _containerStatus.Clear(key);
        }

        /// <summary>
        /// Both AddError overloads consult the same IsErrorFiltered check, so passing details never
        /// changes whether an error is kept. The same holds for the two AddWarning overloads.
        /// </summary>
        public void AddError(string message)
        {
            if (!_stateInTimeContainerLogEventFilter.IsErrorFiltered())
            {
                _containerStatus.AddError(message);
            }
        }

        public void AddWarning(string message)
        {
            if (!_stateInTimeContainerLogEventFilter.IsWarningFiltered())
            {
                _containerStatus.AddWarning(message);
            }
        }

        public void AddError(string message, string details)
        {
            if (!_stateInTimeContainerLogEventFilter.IsErrorFiltered())
            {
                _containerStatus.AddError(message, details);
            }
        }

        public void AddWarning(string message, string details)
        {
            if (!_stateInTimeContainerLogEventFilter.IsWarningFiltered())
            {
                _containerStatus.AddWarning(message, details);
            }
        }

        /// <summary>
        /// This uses its own filter question. In StateInTimeContainerLogEventFilter that question
        /// gives the same answer as IsErrorFiltered, so ignoring errors also drops these failures.
        /// </summary>
        public void AddZeroSessionImportContainerFailed(System.Exception exception)
        {
            if (!_stateInTimeContainerLogEventFilter.IsZeroSessionImportFailedFiltered())
            {
                _containerStatus.AddZeroSessionImportContainerFailed(exception);
            }
        }

        public void AddHistoricalSessionImportContainerFailed(System.Exception exception, System.DateTime sessionDate)
        {
            if (!_stateInTimeContainerLogEventFilter.IsImportHistoricalSessionFailedFiltered())
            {
                _containerStatus.AddHistoricalSessionImportContainerFailed(exception, sessionDate);
            }
        }

        /// <summary>
        /// The decision is made per item: the filter receives the HostItemKey and may ignore this
        /// event for one item while keeping it for others. The exception and message play no part.
        /// </summary>
        public void AddZeroSessionImportItemFailed(System.Exception exception, string message, HostItemKey hostItemKey)
        {
            if (!_stateInTimeContainerLogEventFilter.IsItemZeroSessionImportFailedFiltered(hostItemKey))
            {
                _containerStatus.AddZeroSessionImportItemFailed(exception, message, hostItemKey);
            }
        }

        public void AddZeroSessionImportItemWarning(System.Exception exception, string message, HostItemKey hostItemKey)
        {
            if (!_stateInTimeContainerLogEventFilter.IsItemZeroSessionImportWarningFiltered(hostItemKey))
            {
                _containerStatus.AddZeroSessionImportItemWarning(exception, message, hostItemKey);
            }
        }

        public void AddHistoricalSessionImportItemFailed(System.Exception exception, string message,
                                                         HostItemKey hostItemKey, System.DateTime sessionDate)
        {
            if (!_stateInTimeContainerLogEventFilter.IsItemHistoricalSessionImportFailedFiltered(hostItemKey))
            {
                _containerStatus.AddHistoricalSessionImportItemFailed(exception, message, hostItemKey, sessionDate);
            }
        }

        public void AddHistoricalSessionImportItemWarning(System.Exception exception, string message,
                                                          HostItemKey hostItemKey, System.DateTime sessionDate)
        {
            if (!_stateInTimeContainerLogEventFilter.IsItemHistoricalSessionImportWarningFiltered(hostItemKey))
            {
                _containerStatus.AddHistoricalSessionImportItemWarning(exception, message, hostItemKey, sessionDate);
            }
        }
    }
}
