namespace Ellavan.Auditing.Services
{
    /// <summary>
    /// Missing from the tree; written from its implementations (TempFileNameCreator and the two in
    /// Factories.cs).
    /// </summary>
    public interface ITempFileNameCreator
    {
        string GetTempFileName(string path);
    }
}
