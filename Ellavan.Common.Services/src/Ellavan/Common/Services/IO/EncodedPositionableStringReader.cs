namespace Ellavan.Common.Services.IO
{
    /// <summary>
    /// A PositionableStreamReader which supports automatic by-character encoding and decoding of strings for readLine method.
    /// All ReadXXX methods except ReadLine don't perform encoding/decoding.
    /// </summary>
    public class EncodedPositionableStringReader : PositionableStreamReader
    {
        public EncodedPositionableStringReader(System.IO.Stream stream, System.Text.Encoding encoding, bool detectEncodingFromByteOrderMarks)
            : base(stream, encoding, detectEncodingFromByteOrderMarks)
        {
        }

        /// <summary>
        /// Decodes a encoded string read by readLine.
        /// </summary>
        public override string ReadLine()
        {
            // Only ReadLine unescapes. At the end of the stream, base.ReadLine's null is passed to
            // UnescapeString unchanged.
            return StringEscaper.UnescapeString(base.ReadLine());
        }
    }
}
