/*
 * Implements IDataReader with no data: each call returns a new empty dictionary or list, whatever
 * the readCommentedRows flag says.
 */
using System.Collections.Generic;

namespace Ellavan.Auditing.Services
{
    public class EmptyDataReader : IDataReader
    {
        public IDictionary<string, string> GetData(bool readCommentedRows)
        {
            return new Dictionary<string, string>();
        }

        public IList<string> GetKeysOnly(bool readCommentedRows)
        {
            return new List<string>();
        }
    }
}
