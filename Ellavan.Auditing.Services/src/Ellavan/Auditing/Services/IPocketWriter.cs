namespace Ellavan.Auditing.Services
{
    /// <summary>
    /// Missing from the tree; written from its implementation (FilePocketWriter) and callers
    /// (014's NativeChangeProvider disposes its writers).
    /// </summary>
    public interface IPocketWriter<T> : System.IDisposable
    {
        void Append(T item);

        void Commit();
    }
}
