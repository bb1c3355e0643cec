/// <summary>
/// Cursor source that also hands out a typed IIterator over T values.
/// </summary>
internal interface IEnumerableSource<T> : ICursorSource
{
    IIterator<T> GetEnumerator();
}
