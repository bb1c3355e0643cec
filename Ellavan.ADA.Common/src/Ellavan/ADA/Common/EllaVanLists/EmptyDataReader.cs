/*
 * Data reader with no content: each call returns a new empty dictionary or list, and WriteData
 * discards its input, so an AALToADPropContainer built on it maps nothing.
 */
using System.Collections.Generic;

namespace Ellavan.ADA.Common.EllavanLists
{
    public class EmptyDataReader : IDataReader
    {

        public Dictionary<string, string> GetData(bool readCommentedRows)
        {
            return new Dictionary<string, string>(); 
        }

        public List<string> GetKeysOnly(bool readCommentedRows)
        {
            return new List<string>();
        }

        public void WriteData(Dictionary<string, string> data)
        {
        }
    }
}
