/*
 * Starts a collection of a whole container, then records when that collection was initiated.
 * Before anything is raised, every item reported by the items provider must have an item-collect
 * service registered with the message handler. If any item lacks one, the run aborts with an
 * AbortOperationException that lists those items, and no message is raised. After the container
 * start-collection message goes out, the run stores an initiation time taken from the previous
 * scheduled attempt. Errors while reading or writing that time are logged and not thrown, so they
 * never fail a run whose message has already been raised. The nested ILog supplies the two hooks
 * used for this.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Consumer;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.Manager.Messaging;
using Ellavan.Common.Sit.Manager.Properties;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.OperationService.Attempts;
using Ellavan.Common.Sit.OperationService.Exceptions;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.OperationService.Messaging;
using Ellavan.Common.Sit.OperationService.Messaging.Handler;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Storage;
using Ellavan.Common.Sit.Time;


namespace Ellavan.Common.Sit.Manager.OperationService.Container
{
    /// <summary>
    /// Initiate collection service for items collection operation.
    /// </summary>
    public class InitiateCollectionService : OperationServiceCore
    {
        private readonly ILog _logger;
        private readonly IDateTime _dateTime;
        private readonly ContainerKey _containerKey;
        /// <summary>
        /// Receives the initiation time written after each successful start.
        /// </summary>
        private readonly IConsumer<DateTime> _lastCollectionInitiatedStorage;
        /// <summary>
        /// Its current item set is read on every run, so items added or removed between runs are
        /// checked against registrations at that point.
        /// </summary>
        private readonly IProvider<ICollection<ItemKey>> _actualItemsProvider;
        private readonly IOperationServiceMessageHandler _handler;

        public InitiateCollectionService(
            ContainerKey containerKey,
            IConsumer<DateTime> lastCollectionInitiatedStorage,
            IProvider<ICollection<ItemKey>> actualItemsProvider,
            IOperationServiceMessageHandler operationServiceMessageHandler,
            ILog log,
            OperationKey key, IStorage<Attempt> currentAttemptStorage, IDateTime dateTime = null)
            : base(log, key, currentAttemptStorage)
        {
            _containerKey = containerKey ?? throw new ArgumentNullException(nameof(containerKey));
            _lastCollectionInitiatedStorage = lastCollectionInitiatedStorage ?? throw new ArgumentNullException(nameof(lastCollectionInitiatedStorage));
            _actualItemsProvider = actualItemsProvider ?? throw new ArgumentException(nameof(actualItemsProvider));
            _handler = operationServiceMessageHandler ?? throw new ArgumentNullException(nameof(operationServiceMessageHandler));
            _logger = log ?? throw new ArgumentNullException(nameof(log));
            _dateTime = dateTime ?? SystemDateTime.Instance;
        }

        protected override void OperationCore(ICancellationToken cancellationToken)
        {
            // Despite its name, this list holds the items that have no registered item-collect
            // service, found by probing the handler with each item's ItemCollect operation key.
            var doesNotContainAnyRegisteredItemCollectorService = _actualItemsProvider.Get()
                .Where(itemKey => !_handler.CheckIfServiceRegistered(OperationNames.ItemCollect.ToItemOperationKey(itemKey)))
                .ToList();

            // Example: with items A and B where only A has a registered service, the list is [B],
            // and the exception message is formatted with "B". Several missing items are joined
            // with single spaces.
            if (!doesNotContainAnyRegisteredItemCollectorService.IsEmpty())
            {
                throw new AbortOperationException(string.Format(
                    Resources.ItemsCollectServiceNotRegistratedExceptionMessageFormat,
                    string.Join(" ", doesNotContainAnyRegisteredItemCollectorService)));
            }

            // This is raised only after the registration check has passed, and before the
            // initiation time is stored.
            RaiseOnMessageAvailableEvent(new ContainerStartCollectionMessage(_containerKey));

            // A false result means there was no previous scheduled attempt, so the stored time is
            // left unchanged.
            if (GetCurrentInitiateDateTime(out var currentInitiateDateTime))
            {
                WriteCurrentInitiateDateTime(currentInitiateDateTime);
            }
        }

        /// <summary>
        /// Has three outcomes. With a previous scheduled attempt, it returns true with that
        /// attempt's expected start. With no attempt, or none before it, it returns false with
        /// MinValue. If reading the attempt throws, it logs the error and returns true with the
        /// current UTC time.
        /// </summary>
        private bool GetCurrentInitiateDateTime(out DateTime dateTime)
        {
            try
            {
                var lastAttempt = GetLastAttemptCore();
                // Either a missing last attempt or a missing previous schedule attempt leads to
                // the false result below.
                var transaction = lastAttempt?.PreviousScheduleAttempt;

                if (transaction is null)
                {
                    dateTime = DateTime.MinValue;
                    return false;
                }

                // Recording the scheduled start rather than the actual run time keeps the stored
                // value aligned with the schedule.
                dateTime = transaction.ExpectedStart;
                return true;
            }
            catch (Exception ex)
            {
                // The method then continues past the catch to the fallback below instead of
                // rethrowing.
                _logger.GetCurrentInitiateDateTimeFailed(ex);
            }

            // Reached only after an exception. It takes DateTime.UtcNow directly from the system
            // clock.
            dateTime = DateTime.UtcNow;
            return true;
        }

        private void WriteCurrentInitiateDateTime(DateTime dateTime)
        {
            try
            {
                // Any failure here is logged and swallowed, so the start message already raised
                // stands.
                _lastCollectionInitiatedStorage.Put(dateTime);
            }
            catch (Exception ex)
            {
                _logger.SetCurrentInitiateDateTimeFailed(ex);
            }
        }

        /// <summary>
        /// Logger for <see cref="InitiateCollectionService"/>.
        /// </summary>
        public interface ILog : OperationServiceCore.ILog
        {
            /// <summary>
            /// Called when reading the last attempt throws, before the current-time fallback is
            /// used.
            /// </summary>
            void GetCurrentInitiateDateTimeFailed(Exception ex);

            /// <summary>
            /// Called when storing the initiation time throws.
            /// </summary>
            void SetCurrentInitiateDateTimeFailed(Exception ex);
        }
    }
}
