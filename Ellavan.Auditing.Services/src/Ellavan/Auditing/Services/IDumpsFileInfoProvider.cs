using System.Collections.Generic;

namespace Ellavan.Auditing.Services
{
    /// <summary>
    /// Missing from the tree; written from its implementation (DumpsFileInfoProvider) and callers.
    /// </summary>
    public interface IDumpsFileInfoProvider
    {
        IEnumerable<DumpFileInfo> GetDumps();
    }
}
