using System.Linq;
using Ellavan.ADA.Common.Utils;
using Ellavan.Common.Services.IO;

/// <summary>
/// Unescapes only lines that contain '#'; any other line is returned unchanged.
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
    /// True when the line has no '#', which makes ReadLine return it as read. A null line from the
    /// end of the stream would throw here.
    /// </summary>
    private static bool IsCommentString(string line)
    {
        return !line.Contains(@"#");
    }
}
