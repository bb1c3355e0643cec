/*
 * Formats a DateTime as UTC text and parses such text back. Both methods use one format string
 * from p.cg.
 */
using System;
using System.Globalization;

internal sealed class DateTimeHelper
{
    public static string ToUtcString(DateTime value)
    {
        return value.ToUniversalTime().ToString(p.cg(1955789231));
    }

    public static bool TryParseUtc(string text, out DateTime value)
    {
        string[] formats = new string[1] { p.cg(1955789231) };
        if (DateTime.TryParseExact(text, formats, null, DateTimeStyles.RoundtripKind, out var result))
        {
            value = result.ToUniversalTime();
            return true;
        }

        // On a parse failure the result is DateTime.MinValue, along with false.
        value = DateTime.MinValue;
        return false;
    }
}
