/*
 * ITimeZoneInfo backed by TimeZoneInfo, with one shared stateless instance exposed through
 * Instance.
 */
using System;

namespace Ellavan.Common.Sit.Time
{
    public class SystemTimeZoneInfo : ITimeZoneInfo
    {
        private static readonly SystemTimeZoneInfo _instance = new SystemTimeZoneInfo();

        public static SystemTimeZoneInfo Instance
        {
            get { return _instance; }
        }

        public TimeZoneInfo Local
        {
            get { return TimeZoneInfo.Local; }
        }

        public DateTime ConvertTimeToUtc(DateTime dateTime)
        {
            // A Local or Unspecified Kind is treated as local time and a Utc value is returned
            // unchanged; a local time skipped by a daylight-saving change throws
            // ArgumentException.
            return TimeZoneInfo.ConvertTimeToUtc(dateTime);
        }
    }
}
