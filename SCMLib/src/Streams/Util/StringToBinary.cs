/*
 * Encodes each string as UTF-8 bytes for binary outputs.
 */
using System.Text;

namespace SCMLib.Streams.Util {
    public class StringToBinary : IBinaryProvider<string> {
        public byte[] ToByteArray(string obj) {
            return (Encoding.UTF8.GetBytes(obj));
        }
    }
}
