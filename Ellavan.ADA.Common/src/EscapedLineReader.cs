using System.Linq;
using Ellavan.ADA.Common.Utils;
using Ellavan.Common.Services.IO;

/// <summary>
/// Lines that contain '#' are returned unchanged; any other line is unescaped.
/// </summary>
internal sealed class EscapedLineReader : Ellavan.Common.Services.IO.PositionableStreamReader
{
    public EscapedLineReader(System.IO.Stream stream, System.Text.Encoding encoding, bool detectEncodingFromByteOrderMarks)
        : base(stream, encoding, detectEncodingFromByteOrderMarks)
    {
    }

    public override string ReadLine()
    {
        var line = base.ReadLine();

        return !IsCommentString(line) ? line : CharacterEscaper.UnescapeString(line);
    }

    /// <summary>
    /// True when the line has no '#', which makes ReadLine unescape it. A null line from the end
    /// of the stream is false, so ReadLine returns null.
    /// </summary>
    private static bool IsCommentString(string line)
    {
        return line != null && !line.Contains(@"#");
    }
}
