// Written from their callers (171 EventService: the failures of the event processor that it catches
// per event and the one it throws for a batch with failed events).
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.SharePoint.Audit.Services.Interfaces;

namespace Ellavan.Spa.Core.Audit
{
    /// <summary>One failure of an event processor (one of its stages).</summary>
    [Serializable]
    public class EventProcessorException : Exception
    {
        public EventProcessorException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>Several failures of one kind, raised together.</summary>
    [Serializable]
    public class TypedAggregateException<TException> : Exception
        where TException : Exception
    {
        public TypedAggregateException(string message, IEnumerable<TException> innerExceptions)
            : base(message, innerExceptions?.FirstOrDefault())
        {
            InnerExceptions = (innerExceptions ?? Enumerable.Empty<TException>()).ToList().AsReadOnly();
        }

        public IReadOnlyList<TException> InnerExceptions { get; }
    }

    /// <summary>An event that could not be prepared for processing.</summary>
    [Serializable]
    public class EventPreprocessorException<TEvent> : Exception
    {
        public EventPreprocessorException(string message, TEvent sourceEvent, Exception innerException)
            : base(message, innerException)
        {
            SourceEvent = sourceEvent;
        }

        public TEvent SourceEvent { get; }
    }

    /// <summary>A batch in which some events failed; it names them.</summary>
    [Serializable]
    public class EventProcessingException : Exception
    {
        public EventProcessingException(string message, IEnumerable<Event> failedEvents)
            : base(message)
        {
            FailedEvents = (failedEvents ?? Enumerable.Empty<Event>()).ToList();
        }

        public List<Event> FailedEvents { get; }
    }
}
