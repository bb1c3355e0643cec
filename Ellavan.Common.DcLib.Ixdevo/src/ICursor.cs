/// <summary>
/// Internal cursor interfaces: an untyped cursor, a typed cursor that also offers Release, and
/// iterables that hand them out.
/// </summary>
internal interface ICursor
{
    bool MoveNext();
    object Current { get; }
    void Reset();
}

internal interface IReleasable
{
    void Release();
}

internal interface ITypedCursor<T> : ICursor, IReleasable
{
    new T Current { get; }
}

internal interface ITypedIterable<T> : IIterable
{
    ITypedCursor<T> GetEnumerator();
}

internal interface IIterable
{
    ICursor GetCursor();
}
