using System;
using System.Collections.Generic;
using Ellavan.Common.EffectiveAccess;

/// <summary>
/// Written for the build: a native structure together with the buffers its pointers lead into.
/// Disposing frees every buffer, so the structure must not be used afterwards.
/// </summary>
internal sealed class NativeHandleHolder<T> : IDisposable where T : struct
{
    private readonly T value;
    private readonly List<SafeGlobalHandle> handles;

    internal NativeHandleHolder(T value, List<SafeGlobalHandle> handles)
    {
        this.value = value;
        this.handles = handles;
    }

    internal T GetValue()
    {
        return value;
    }

    public void Dispose()
    {
        foreach (SafeGlobalHandle handle in handles)
        {
            handle?.Dispose();
        }
    }
}
