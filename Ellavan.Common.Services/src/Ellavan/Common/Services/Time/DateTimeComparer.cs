/*
 * Orders DateTime values by their UTC instant, so a Local and a Utc value for the same moment
 * compare equal.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.Common.Services.Time
{
    public class DateTimeComparer : IComparer<DateTime>
    {
        public int Compare(DateTime x, DateTime y)
        {
            return DateTime.Compare(x.ToUniversalTime(), y.ToUniversalTime());
        }
    }
}
