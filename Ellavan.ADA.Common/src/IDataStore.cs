/// <summary>
/// Generic contract saving and loading a single value of type T.
/// </summary>
internal interface IDataStore<T>
{
    void Save(T data);

    T Load();
}
