/*
 * Checks whether a DateTime lies within fixed bounds for the SQL Server smalldatetime and datetime
 * types, returning false below the minimum or above the maximum.
 */
using System;

namespace Ellavan.Common.Services.Time
{
    public class DateTimeMsSqlValidator
    {
        //http://blogs.msdn.com/b/sqlprogrammability/archive/2006/10/24/datetime-vs-smalldatetime.aspx
        public static bool ValidateSmallDateTime(DateTime dateTime)
        {
            // Bounds are inclusive, and DateTime comparison uses ticks only, so the Utc Kind of
            // the bounds has no effect on a Local or Unspecified argument.
            if (dateTime < smallDateTimeMinValue)
                return false;
            if (dateTime > smallDateTimeMaxValue)
                return false;
            return true;
        }

        public static bool ValidateDateTime(DateTime dateTime)
        {
            if (dateTime < datetimeMinValue)
                return false;
            if (dateTime > datetimeMaxValue)
                return false;
            return true;
        }

        private static readonly DateTime smallDateTimeMinValue =
            new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private static readonly DateTime smallDateTimeMaxValue =
            new DateTime(2079, 6, 6, 0, 0, 0, DateTimeKind.Utc);

        private static readonly DateTime datetimeMinValue =
            new DateTime(1753, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private static readonly DateTime datetimeMaxValue =
            new DateTime(9999, 12, 31, 0, 0, 0, DateTimeKind.Utc);
    }
}
