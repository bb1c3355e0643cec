/*
 * Contract that splits a folder path or a file path into string sequences.
 */
using System.Collections.Generic;

namespace Ellavan.DataClassification.Core
{
    public interface IFolderPathSplitter
    {
        IEnumerable<string> SplitFolder(string folderPath);

        IEnumerable<string> SplitFile(string filePath);
    }
}
