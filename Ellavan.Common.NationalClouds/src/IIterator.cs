/// <summary>
/// Refreshable cursor whose GetValue hides the object version and returns T.
/// </summary>
internal interface IIterator<T> : ICursor, IRefreshable
{
    new T GetValue();
}
