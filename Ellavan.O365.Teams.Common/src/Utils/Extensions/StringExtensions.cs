/*
 * String helpers for current-culture formatting, upper-casing the first character, and splitting a
 * camel-case word into spaced words.
 */
using System;
using System.Globalization;
using System.Text;

namespace Ellavan.O365.Teams.Common.Utils.Extensions
{
  public static class StringExtensions
  {
    public static string AsFormat(this string format, params object[] args)
    {
      return string.Format(CultureInfo.CurrentCulture, format, args);
    }

    public static string ToUpperFirstLetter(this string value)
    {
      // Null and empty strings come back unchanged, and only the first character is altered.
      return !string.IsNullOrEmpty(value) ? char.ToUpper(value[0]) + value.Substring(1) : value;
    }

    public static string ToSpacedSentence(this string value, bool upFirstLetter = false)
    {
      // Null, empty or whitespace-only input gives an empty string, never null.
      if (string.IsNullOrWhiteSpace(value))
        return string.Empty;

      var sb = new StringBuilder(value.Length + 5);

      sb.Append(upFirstLetter ? char.ToUpper(value[0]) : value[0]);
      for (int i = 1; i < value.Length; i++)
      {
        // A space is inserted before each uppercase letter not already preceded by a space, so
        // "NodeStorage" becomes "Node Storage" and "HTTPServer" becomes "H T T P Server".
        if (char.IsUpper(value[i]) && value[i - 1] != ' ')
          sb.Append(' ');

        sb.Append(value[i]);
      }

      return sb.ToString();
    }
  }
}
