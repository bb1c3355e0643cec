// Written from its caller (002 TaskService, which sends the reminder digest in the notification window
// and then records the time): the part of the product's AccessInformationCenter.Model.Notifications that
// is used; the Model library is missing from the tree. Both values are appSettings of
// AccessInformationCenter.config: "NotificationTime", the time of day the digest is due (HH:mm), and
// "NotificationLastSentTime", written here.
using System;
using System.Globalization;

namespace AccessInformationCenter.Model
{
    public static class Notifications
    {
        public const string NotificationTimeKey = "NotificationTime";
        public const string NotificationLastSentTimeKey = "NotificationLastSentTime";

        /// <summary>
        /// DateTime.MinValue when no digest was recorded yet.
        /// </summary>
        public static DateTime NotificationLastSentTime
        {
            get
            {
                string value = ConfigurationFile.GetAppSetting(NotificationLastSentTimeKey);
                return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime time)
                    ? time
                    : DateTime.MinValue;
            }
            set
            {
                ConfigurationFile.SetAppSetting(NotificationLastSentTimeKey, value.ToString("o", CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// True once a day: from the configured time of day on, until a digest sent at or after that
        /// time is recorded. Without a valid NotificationTime no digest is due.
        /// </summary>
        public static bool IsNotificationWindow()
        {
            string value = ConfigurationFile.GetAppSetting(NotificationTimeKey);
            if (!TimeSpan.TryParseExact(value, @"hh\:mm", CultureInfo.InvariantCulture, out TimeSpan timeOfDay))
            {
                return false;
            }
            DateTime now = DateTime.Now;
            DateTime due = now.Date + timeOfDay;
            return now >= due && NotificationLastSentTime < due;
        }
    }
}
