// Missing from the tree; written from its caller (083 MatchingSettings), whose interval settings
// are stored as whole seconds (DataSettingsReadInterval 300 = 5 minutes, ForceUploadDataInterval
// 604800 = 7 days) and read as TimeSpan.
using System;

namespace Ellavan.CommonAPI.Common
{
    public static class TimeSpanConvertor
    {
        public static TimeSpan ConverTo(int seconds)
        {
            return TimeSpan.FromSeconds(seconds);
        }

        public static int ConverTo(TimeSpan interval)
        {
            return (int)interval.TotalSeconds;
        }
    }
}
