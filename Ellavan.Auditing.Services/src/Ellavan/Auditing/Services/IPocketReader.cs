using System.Collections.Generic;

namespace Ellavan.Auditing.Services
{
    /// <summary>
    /// Missing from the tree; written from its implementations (FilePocketReader,
    /// CompositePocketReader): Load yields the pocket's items, Release drops the pocket.
    /// </summary>
    public interface IPocketReader<T>
    {
        IEnumerable<T> Load();

        void Release();
    }
}
