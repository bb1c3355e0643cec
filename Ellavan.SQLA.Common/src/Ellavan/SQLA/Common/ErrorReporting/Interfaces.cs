// Written from their callers and implementers in this assembly (EventLogListener, EventMessageFactory,
// EventOmitList, HealthProvider, EventWriter) and in 153/173; the original interfaces were lost.
namespace Ellavan.SQLA.Common.ErrorReporting
{
    using System;
    using Ellavan.SQLA.Common.ErrorReporting.Cache;
    using Ellavan.SQLA.Common.ErrorReporting.Common;

    public interface IEventListener
    {
        void WriteEvent(Event @event);
    }

    public interface IEventMessageFactory
    {
        string GetEventText(SqlaEventId eventId, string[] parameters);
    }

    public interface IEventOmitList
    {
        bool IsOmitted(Event ev);
    }

    public interface IHealthProvider
    {
        void AddEvent(Event ev);

        bool HasErrors { get; }

        bool HasWarnings { get; }

        void InitCache(IEventsCache cache);

        void ResetCache();

        event EventHandler<ProcessLogRecordArgs> EventAdding;
    }
}
