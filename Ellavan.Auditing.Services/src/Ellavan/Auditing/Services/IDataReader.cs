using System.Collections.Generic;

namespace Ellavan.Auditing.Services
{
    /// <summary>
    /// Missing from the tree; written from its implementations (TxtFileReader, EmptyDataReader):
    /// key/value rows of a list file.
    /// </summary>
    public interface IDataReader
    {
        IDictionary<string, string> GetData(bool readCommentedRows);

        IList<string> GetKeysOnly(bool readCommentedRows);
    }
}
