/*
 * Disposable scope whose Get returns a T; callers release it through IDisposable.
 */
using System;

internal interface IScope<T> : IDisposable
{
    T Get();
}
