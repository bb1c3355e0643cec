using System;

namespace Ellavan.Common.Services.Time
{
    /// <summary>
    /// Missing from the tree; written from its callers (106's AzureStateInTimeClient calls the ISO
    /// 8601 form on a DateTime): the extension form of DateTimeFunctions.DateTimeToIso8601String.
    /// </summary>
    public static class DateTimeExtensions
    {
        public static string DateTimeToIso8601String(this DateTime dateTime)
        {
            return DateTimeFunctions.DateTimeToIso8601String(dateTime);
        }
    }
}
