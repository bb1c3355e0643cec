/*
 * Contracts for storing collections. A writer made for each file path takes single items or
 * sequences through Append and has a separate Commit step. A storage loads, saves or clears a
 * whole collection. Readers and writers stream items one at a time, with EndOfStorage marking
 * exhaustion and Reset restarting the reader.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.Common.Services.IO
{
    public interface ITransactionalWriter<T> : IDisposable
    {
        void Append(T item);
        void Append(IEnumerable<T> items);
        void Commit();
    }

    public interface ITransactionalWriterFactory<T>
    {
        ITransactionalWriter<T> CreateWriter(string filePath);
    }

    public interface ICollectionStorage<T>
    {
        IEnumerable<T> Load();
        void Save(IEnumerable<T> items);
        void Clear();
    }

    public interface ICollectionReader<T> : IDisposable
    {
        bool EndOfStorage { get; }
        T ReadItem();
        IEnumerable<T> ReadToEnd();
		void Reset();
    }

    public interface ICollectionWriter<in T> : IDisposable
    {
        void WriteItem(T item);
    }
}
