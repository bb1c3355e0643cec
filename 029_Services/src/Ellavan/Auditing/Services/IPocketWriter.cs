namespace Ellavan.Auditing.Services
{
    /// <summary>
    /// Missing from the tree; written from its implementation (FilePocketWriter) and callers.
    /// </summary>
    public interface IPocketWriter<T>
    {
        void Append(T item);

        void Commit();
    }
}
