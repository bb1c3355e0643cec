/*
 * Parses and formats timestamps with six fractional-second digits and an offset such as +02:00;
 * parsing uses the current culture and throws ArgumentException carrying the rejected text.
 */
using System;
using System.Globalization;

static class DateFormats
{
    const string DateTimeFormat = "yyyy-MM-ddTHH:mm:ss.ffffffzzz"; static readonly string[] DateTimeFormats = new[] { DateTimeFormat }; public static DateTime ParseExactDate(string text) { if (DateTime.TryParseExact(text, DateTimeFormats, null, DateTimeStyles.None, out var result)) { return result; } throw new ArgumentException(text); } public static string FormatDate(DateTime dateTime) { return dateTime.ToString(DateTimeFormat, CultureInfo.InvariantCulture); }
}
