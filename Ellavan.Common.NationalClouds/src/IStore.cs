/// <summary>
/// String-keyed store of T, with try-pattern lookup and Set for writing values.
/// </summary>
internal interface IStore<T>
{
    bool TryGet(string key, out T value);

    void Set(string key, T value);
}
