/*
 * Disposable sink that accepts T values one at a time through Write.
 */
using System;

internal interface IWriter<T> : IDisposable
{
    void Write(T value);
}
