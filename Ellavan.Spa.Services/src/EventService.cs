/*
 * Runs a collection of events through an injected event processor as one batch, started and
 * finished through EventProcessorHelper around the per-event calls. Each event is processed on its
 * own, so one that fails with either of the two recognized processing exceptions is logged and set
 * aside while the rest continue. Once the batch is finished, any set-aside events are thrown
 * together in a single EventProcessingException. Dispose passes disposal on to the processor when
 * it implements IDisposable.
 */
#region using

using System;
using System.Collections.Generic;
using Common.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Services;
using Ellavan.Spa.Core.Audit;
using Ellavan.Spa.Services.Interfaces;
using Event = Ellavan.SharePoint.Audit.Services.Interfaces.Event;

#endregion

namespace Ellavan.Spa.Services
{
    [ErrorHandlerBehavior(typeof(ErrorHandler<DefaultLogManager>), DefaultExceptionType = typeof(ServerRuntimeException))]
    internal sealed class EventService : IEventService, IDisposable
    {
        #region Fields

        private static readonly ILog LogThis = LogManager.GetCurrentClassLogger();
        private readonly IEventProcessor<Event> _mEventProcessor;

        #endregion

        #region Constructors

        public EventService(IEventProcessor<Event> eventProcessor)
        {
            _mEventProcessor = eventProcessor;
        }

        #endregion

        #region Public API

        /// <summary>
        /// A null collection is rejected before the batch starts; an empty one starts and finishes
        /// a batch and returns without error.
        /// </summary>
        public void AddEvents(ICollection<Event> events)
        {
            if (events == null)
            {
                throw new ArgumentNullException("events");
            }

            LogThis.Debug("Starting processing events...");

            // Stays null until the first failure, so null after the loop means every event went
            // through.
            List<Event> failedEvents = null;

            // Called outside the try, so if starting the batch throws, FinishBatchProcessing is
            // not called.
            EventProcessorHelper.StartBatchProcessing(_mEventProcessor);

            try
            {
                foreach (var @event in events)
                {
                    // The per-event try lets the loop go on after a failure: with five events
                    // where the second and fourth fail, all five are attempted and the list ends
                    // holding those two, in input order.
                    try
                    {
                        _mEventProcessor.ProcessEvent(@event);
                    }
                    catch (TypedAggregateException<EventProcessorException> e)
                    {
                        LogThis.Error("Processing events failed.", e);

                        // Each inner exception gets its own log entry after the aggregate itself.
                        foreach (var innerException in e.InnerExceptions)
                        {
                            LogThis.Error(innerException);
                        }

                        AddBadEvent(ref failedEvents, @event);
                    }
                    catch (EventPreprocessorException<Event> e)
                    {
                        LogThis.Error("Failed to preprocess event.", e);
                        AddBadEvent(ref failedEvents, @event);
                    }
                }
            }
            finally
            {
                // Only the two caught exception types are collected; any other exception from
                // ProcessEvent passes on, but only after the batch is finished.
                EventProcessorHelper.FinishBatchProcessing(_mEventProcessor);
            }

            // Thrown only after the batch is finished.
            if (failedEvents != null)
            {
                throw new
                    EventProcessingException("Some events were failed to added in database due to some error. Please check log file for df.",
                                             failedEvents);
            }

            LogThis.Debug("Finishing processing events...");
        }

        #endregion

        #region Private Implementation

        /// <summary>
        /// Takes the list by ref so the list created on the first failure reaches the caller's
        /// variable.
        /// </summary>
        private static void AddBadEvent(ref List<Event> failedEvents, Event badEvent)
        {
            if (failedEvents == null)
            {
                failedEvents = new List<Event>();
            }

            failedEvents.Add(badEvent);
        }

        public void Dispose()
        {
            var disposable = _mEventProcessor as IDisposable;

            if (disposable != null)
            {
                disposable.Dispose();
            }
        }

        #endregion
    }
}
