using System.IO;
using System.Text;

namespace Ellavan.Common.Services.IO
{
    /// <summary>
    /// Missing from the tree; written from its callers (102's snapshot maps and file databases).
    /// Each object is one line of text made by the converter, UTF-8, ended by "\n". Deserialize
    /// reads exactly one line byte by byte, so the stream stands at the next object afterwards
    /// (the positional readers and indexes rely on that).
    /// </summary>
    public class TextSerializer<T> : ISerializer<T>
    {
        private static readonly Encoding LineEncoding = new UTF8Encoding(false);

        private readonly IObjectTextConverter<T> _converter;

        public TextSerializer(IObjectTextConverter<T> converter)
        {
            _converter = converter;
        }

        public void Serialize(Stream stream, T obj)
        {
            byte[] bytes = LineEncoding.GetBytes(_converter.ConvertToString(obj) + "\n");
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// At the end of the stream the converter is given an empty line.
        /// </summary>
        public T Deserialize(Stream stream)
        {
            var line = new MemoryStream();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
                line.WriteByte((byte)b);

            string text = LineEncoding.GetString(line.GetBuffer(), 0, (int)line.Length).TrimEnd('\r');
            return _converter.ConvertFromString(text);
        }
    }
}
