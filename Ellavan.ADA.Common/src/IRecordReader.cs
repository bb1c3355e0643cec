/*
 * Disposable sequential reader of T records with a settable position and an end flag.
 */
using System;

internal interface IRecordReader<T> : IDisposable
{
    long Position { get; set; }

    bool EndOfStorage { get; }

    T Read();
}
