/*
 * Defines an event cache that appends events, removes them by predicate, lists and clears them,
 * and loads and saves them. It builds on a disposable preprocessor that returns a bool for each
 * event; a disposable processor contract is declared alongside it.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.Spa.Common.Core
{
    public interface IEventCache<TEvent> : IEventPreprocessor<TEvent>
    {
        void AppendRecord(TEvent source);
        void Remove(Func<TEvent, bool> predicate);
        IEnumerable<TEvent> GetItems();
        void Clear();

        void Load();
        void Save();
    }

    public interface IEventPreprocessor<in T> : IDisposable
    {
        bool PreprocessEvent(T source);
    }

    public interface IEventProcessor<in T> : IDisposable
    {
        void ProcessEvent(T source);
    }
}
