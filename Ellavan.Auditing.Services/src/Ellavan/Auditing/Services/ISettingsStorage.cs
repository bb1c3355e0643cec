namespace Ellavan.Auditing.Services
{
    /// <summary>
    /// Missing from the tree; written from its implementations (SettingsFileStorage and its
    /// decorators) and callers: settings of type T loaded from and saved to a file path.
    /// </summary>
    public interface ISettingsStorage<T>
    {
        bool TryLoad(string filePath, out T settings);

        void Save(string filePath, T settings);
    }
}
