/*
 * Converts between DateTime and signed millisecond counts from the Unix epoch, 1970-01-01 UTC;
 * results are UTC.
 */
using System;

namespace Ellavan.O365.AzureAd.GraphApiLogons.Converters
{
    public class LogonDateTimeConvertor
    {
        private static readonly DateTime unixTimeBase = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
        public static DateTime MillisecondsToDateTime(long signinDateTimeInMillis)
        {
            var originDate = unixTimeBase;
            return originDate.AddMilliseconds(signinDateTimeInMillis);
        }

        public static long DateTimeToMilliseconds(DateTime dt)
        {
            // Kind is ignored in the subtraction, and fractional milliseconds are rounded to the
            // nearest whole value.
            return Convert.ToInt64((dt - unixTimeBase).TotalMilliseconds);
        }
    }
}
