/*
 * Chooses the time window of audit events to fetch and routes the results to the event processor.
 * On a first run, when nothing has been written yet and initial responses are supported, it
 * fetches the last three hours into ProcessInitialResponse. Otherwise it computes a start time and
 * fetches from there until now into ProcessResponse. Warnings are cleared at the start of each
 * call and handed back through the out parameter.
 */
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.JSON;
using Ellavan.Common.MicrosoftGraph;
using Ellavan.O365.AzureAd.MsGraph.Batching;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Ellavan.O365.AzureAd.MsGraph
{
  public class MsGraphEventCollector
  {
    private readonly VelleNoGraphEventProcessor _eventProcessor;
    private readonly MsGraphAuditLogCollectorManager _auditLogCollectorManager;
    /// <summary>
    /// This list is refilled on every CollectEvents call, so the warnings returned describe only
    /// that call.
    /// </summary>
    private readonly List<string> _warningMessages = new List<string>();

    public MsGraphEventCollector(MsGraphApiConnection connection, VelleNoGraphEventProcessor eventProcessor, BatchingParameters parameters)
    {
      _eventProcessor = eventProcessor;
      _auditLogCollectorManager = new MsGraphAuditLogCollectorManager(connection, parameters);
    }

    public void CollectEvents(out string[] warningMessages)
    {
      _warningMessages.Clear();
      DateTime from;

      if (_eventProcessor.LastEventTimeWritten == DateTime.MinValue && _eventProcessor.SupportInitialResponse)
      {
        CollectInitialEvents();
      }
      else
      {
        CollectEventsInPeriod(out from);
        Trace.TraceInformation(string.Format(Resources.EventsCollectorPeriodInformation, from, DateTime.UtcNow));
        // UtcNow is read again here, so the end of the range can be slightly later than the time
        // just logged.
        _auditLogCollectorManager.GetEvents(from, DateTime.UtcNow, ProcessEvents);
      }

      warningMessages = _warningMessages.ToArray();
    }

    private void CollectInitialEvents()
    {
      var dtTo = DateTime.UtcNow;
      // The initial window is fixed at three hours before now.
      var dtFrom = dtTo.AddHours(-3);

      Trace.TraceInformation(string.Format(Resources.InitialEventsCollectorPeriodInformation, dtFrom, dtTo));
      _auditLogCollectorManager.GetEvents(dtFrom, dtTo, ProcessInitialEvents);
    }

    private void ProcessInitialEvents(DateTime time, ICollection<JsonVal> events)
    {
      _eventProcessor.ProcessInitialResponse(events, time);
    }
    private void ProcessEvents(DateTime time, ICollection<JsonVal> events)
    {
      _eventProcessor.ProcessResponse(events);
    }

    private void CollectEventsInPeriod(out DateTime from)
    {
      var currentDt = DateTime.UtcNow;
      // The span is 29 days, 23 hours and 55 minutes, which is five minutes short of 30 days. It
      // is the oldest start time the collector will use.
      var before24HoursPeriod = new TimeSpan(29, 23, 55, 0);
      if (_eventProcessor.LastEventTimeWritten == DateTime.MinValue)
      {
        // This branch is reached only when nothing has been written yet and initial responses are
        // not supported. Collection then starts two days back.
        from = currentDt.AddDays(-2);
        Trace.TraceInformation(string.Format(Resources.EventsCollectorPeriodInformation, from, currentDt));
        return;
      }

      // Example: if the last event was written 40 days ago, the start is clamped to now minus the
      // span and a warning is recorded, so the events in between are not requested.
      if (_eventProcessor.LastEventTimeWritten < currentDt - before24HoursPeriod)
      {
        var warning = Resources.OutOfRangeEventsPeriodError
          + string.Format(Resources.OutOfRangeEventsPeriodInformation, _eventProcessor.LastEventTimeWritten.ToLocalTime(),
            (currentDt - before24HoursPeriod).ToLocalTime());
        _warningMessages.Add(warning);
        Trace.TraceWarning(warning);

        from = currentDt.Subtract(before24HoursPeriod);
      }
      else
      {
        // Within the window, collection resumes exactly at the last written event time.
        from = _eventProcessor.LastEventTimeWritten;
      }
    }
  }
}
