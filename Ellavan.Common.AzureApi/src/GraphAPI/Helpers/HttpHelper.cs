/*
 * Wraps Uri escaping for Graph query strings. Null or empty input is returned unchanged, and
 * double quotes are handled explicitly as %22 in both directions.
 */
using Ellavan.Common.AzureApi.Common;
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization.Json;

namespace Ellavan.Common.AzureApi.GraphApi.Helpers
{
    public class HttpHelper
    {
        public static string UrlEncode(string message)
        {
            if (string.IsNullOrEmpty(message))
                return message;
            // EscapeDataString percent-encodes reserved characters. The Replace makes sure any
            // double quote that is left ends up as %22.
            return Uri.EscapeDataString(message).Replace(@"""", @"%22");
        }

        public static string UrlDecode(string message)
        {
            if (string.IsNullOrEmpty(message))
                return message;
            // Any %22 is turned back into a quote before unescaping, so UrlDecode(UrlEncode(s))
            // returns s.
            return Uri.UnescapeDataString(message.Replace(@"%22", @""""));
        }
    }
}
