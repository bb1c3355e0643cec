/*
 * Time zone abstraction: the local zone and conversion of a DateTime to UTC.
 */
using System;

namespace Ellavan.Common.Sit.Time
{
    public interface ITimeZoneInfo
    {
        TimeZoneInfo Local { get; }

        DateTime ConvertTimeToUtc(DateTime dateTime);
    }
}
