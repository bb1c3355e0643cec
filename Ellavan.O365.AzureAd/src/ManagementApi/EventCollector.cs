/*
 * Registers a subscription for the processor's subscription type, lists content for a time window,
 * and passes each response to the processor's handlers, gathering error text as warnings. On a
 * first run, when the processor supports an initial response, a three-hour window is used and one
 * content item is chosen by the processor's selector. Otherwise the window starts at the last
 * written event time, or two days back if there is none, and is clamped to the retention limit.
 * Warnings are kept in _errors, which is shared by the helper methods and cleared at the start of
 * each CollectEvents call.
 */
using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.ManagementApi;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Ellavan.O365.AzureAd.ManagementApi
{
    public class EventCollector
    {
        private readonly SubscriptionManager _subscriptionManager;
        private IEventProcessor _eventProcessor;
        private int _requestsCount;

        /// <summary>
        /// Filled by the retention warning and by ProcessError during one CollectEvents call, then
        /// copied out as warningMessages.
        /// </summary>
        private List<string> _errors = new List<string>();

        public EventCollector(
            IAuthenticatedClient connection,
            IEventProcessor eventProcessor,
            int connectionsCount,
            bool usePublicherIdentifierFeature,
            ApiEndpointConfig apiEndpointConfig)
        {
            _subscriptionManager = new SubscriptionManager(connection, usePublicherIdentifierFeature, apiEndpointConfig);
            _eventProcessor = eventProcessor;
            // Only the incremental path uses this value, as
            // SubscriptionDiscoveryOptions.ConnectionsCount.
            _requestsCount = connectionsCount;
        }

        public void CollectEvents(out string[] warningMessages)
        {
            _errors.Clear();
            var subscriptionContext = _subscriptionManager.Register(_eventProcessor.SubscriptionType);
            // MinValue means no event has been written yet; only then, and only with processor
            // support, is the initial-response path taken.
            if (_eventProcessor.LastEventTimeWritten == DateTime.MinValue && _eventProcessor.SupportInitialResponse)
            {
                SubscriptionContentResponse initialContentResponse = null;
                var now = DateTime.UtcNow;
                var from = now.AddHours(-3);
                // The callback stores the response; ProcessInitialResponse gets whatever it holds
                // once ListContents returns, or null if nothing was assigned.
                subscriptionContext.ListContents(from, now, e => initialContentResponse = e);
                ProcessInitialResponse(initialContentResponse, _eventProcessor.InitialResponseHandler, _eventProcessor.InitialContentSelector, from, now);
            }
            else
            {
                var now = DateTime.UtcNow;
                var LIMIT_DATA_RETENTION = new TimeSpan(6, 23, 55, 0); // 6 days 23 hours 55 mins
                DateTime fromDate;
                if (_eventProcessor.LastEventTimeWritten == DateTime.MinValue)
                {
                    // Nothing written yet and no initial-response support, so the window starts
                    // two days back.
                    fromDate = now.AddDays(-2);
                }
                else if (_eventProcessor.LastEventTimeWritten < (now - LIMIT_DATA_RETENTION))
                {
                    // Example: last event written 8 days ago is earlier than now minus 6 d 23 h 55
                    // min, so a warning is recorded and the window starts at that limit instead.
                    var logMessage = Resource.MaApi_DataLostWarning + String.Format(Resource.MaApi_LastEvetTime, _eventProcessor.LastEventTimeWritten.ToLocalTime(), (now - LIMIT_DATA_RETENTION).ToLocalTime());
                    _errors.Add(logMessage);
                    Trace.TraceWarning(logMessage);
                    fromDate = now.Subtract(LIMIT_DATA_RETENTION);
                }
                else
                {
                    fromDate = _eventProcessor.LastEventTimeWritten;
                }

                // The end time is a fresh UtcNow, slightly later than now, and each response goes
                // through ProcessResponse to the processor's handler.
                subscriptionContext.ListContents(
                    fromDate,
                    DateTime.UtcNow,
                    e => ProcessResponse(e, _eventProcessor.ResponseHandler),
                    new SubscriptionDiscoveryOptions { ConnectionsCount = _requestsCount });
            }
            // ToArray copies the list, so the next call's Clear does not change the returned
            // array.
            warningMessages = _errors.ToArray();
        }

        /// <summary>
        /// Errors are recorded but the handler is still called; a null response gives the selector
        /// a null collection.
        /// </summary>
        private void ProcessInitialResponse(SubscriptionContentResponse e, Action<InitialSubcriptionResponse> s, Func<ICollection<SubscriptionContent>, SubscriptionContent> selector, DateTime from, DateTime to)
        {
            if (e?.Error != null)
            {
                ProcessError(e.Error);
            }
            s(new InitialSubcriptionResponse(selector(e?.Content), from, to));
        }

        /// <summary>
        /// Unlike the initial path, the response is read without a null check.
        /// </summary>
        private void ProcessResponse(SubscriptionContentResponse e, Action<SubscriptionResponse> s)
        {
            if (e.Error != null)
            {
                ProcessError(e.Error);
            }
            s(new SubscriptionResponse(e.Content));
        }

        /// <summary>
        /// Appends each inner exception's message in order.
        /// </summary>
        private void ProcessError(Ellavan.Common.Powershell.AggregateException e)
        {
            Exception exceptionToLog = null;
            foreach (var inner in e.InnerExceptions)
            {
                exceptionToLog = inner;
                _errors.Add(exceptionToLog.Message);
            }
        }
    }
}
