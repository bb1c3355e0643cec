/*
 * Declares the shared contracts that implementations plug into: running an action, cloning,
 * creating threads, keyed multi-value lookups, transforming sequences, and writing, reading or
 * text-converting single objects. The data-map contracts extend IDisposable, so whoever obtains a
 * map disposes it after the lookups.
 */
using System.Collections.Generic;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections;

namespace Ellavan.Common.Services
{
    public interface IExecutor
    {
        void Execute(Action action);
    }

    public interface ICloneable<out T>
    {
        T Clone();
    }

    public interface IThreadCreator
    {
        Thread CreateThread();
    }

    /// <summary>
    /// A key can map to several values: ItemsCount gives how many belong to one key, and
    /// AllItemsCount gives the total over all keys.
    /// </summary>
    public interface IDataMap<TKey, TValue> : IDisposable
    {
        bool TryGetData(TKey key, out IEnumerable<TValue> values);

        bool TryGetFirst(TKey key, out TValue value);

        int ItemsCount(TKey key);

        int AllItemsCount { get; }
    }

    public interface IFileDataMap<TKey, TValue> : IDataMap<TKey, TValue>, IEnumerable<TValue>
    {
        /// <summary>
        /// This overload returns each value wrapped in a PositionValueContainer instead of the bare
        /// value.
        /// </summary>
        bool TryGetData(TKey key, out IEnumerable<PositionValueContainer<TValue>> positionContainers);
    }

    public interface ICollectionHandler<T>
    {
        IEnumerable<T> Handle(IEnumerable<T> collection);
    }
}

namespace Ellavan.Common.Services.IO
{
    public interface IObjectWriter<in T> : IDisposable
    {
        void Write(T item);
    }

    public interface IObjectReader<out T> : IDisposable
    {
        T Read();
    }

    public interface IObjectTextConverter<T>
	{
		string ConvertToString(T obj);

		T ConvertFromString(string str);
	}
}
