using System;

namespace Ellavan.Auditing.Services
{
    /// <summary>
    /// Missing from the tree; written from its implementation (DumpTimeFileManager) and callers:
    /// file paths that carry a time.
    /// </summary>
    public interface ITimeFileManager
    {
        string Extension { get; }

        string CreateFilePath(DateTime fileTime);

        DateTime GetFileTime(string filePath);
    }
}
