/*
 * Decides whether an error message may be reported again by keeping one timestamp per message in a
 * notifications file under the product data path. Each message is reduced to a key by hashing its
 * lower-cased text, so messages that differ only in case share one entry.
 * NotificationLimitExceeded reads the file, looks up that key, and compares its time plus the
 * configured interval with the current UTC time. SaveNotification reads the file again, sets the
 * key's time to now and writes the whole set back. The interval comes from the settings reader and
 * is kept once a read succeeds.
 */
namespace Ellavan.CommonAPI.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using Ellavan.CommonAPI.Common;
    using Ellavan.CommonAPI.Interfaces;
    using Ellavan.DataClassification.Common;
    using Ellavan.DataClassification.Interfaces;

    /// <summary>
    /// Notification manager.
    /// </summary>
    public class SmartNotificationManager : INotificationManager
    {
        private readonly IDataClassificationSettingsReader<DataClassification.DataDiscoveryCoreConfiguration> _settingsReader;
        private readonly INotificationsReader _notificationsReader;
        private readonly INotificationsWriter _notificationsWriter;
        private TimeSpan? _notificationTimeout;
        /// <summary>
        /// Reset on every dictionary read, and replaced by the saved copy after a successful write.
        /// </summary>
        private Dictionary<string, DateTime> _notifications;

        /// <summary>
        /// Initializes a new instance of the <see cref="SmartNotificationManager"/> class.
        /// </summary>
        /// <param name="settingsReader">Settings reader instance.</param>
        /// <param name="notificationsReader">Notification reader instance.</param>
        /// <param name="notificationsWriter">Notification writer instance.</param>
        public SmartNotificationManager(IDataClassificationSettingsReader<DataClassification.DataDiscoveryCoreConfiguration> settingsReader, INotificationsReader notificationsReader, INotificationsWriter notificationsWriter)
        {
            this._settingsReader = settingsReader ?? throw new ArgumentException("settingsReader can't be null");
            this._notificationsReader = notificationsReader ?? throw new ArgumentNullException("notificationsReader");
            this._notificationsWriter = notificationsWriter ?? throw new ArgumentNullException("notificationsWriter");
        }

        /// <summary>
        /// Check notification limit for the same error message.
        /// </summary>
        /// <param name="errorMessage">Error message.</param>
        /// <returns>True if the same message was already notified within the timeout.</returns>
        public bool NotificationLimitExceeded(string errorMessage)
        {
            DateTime? lastNotificationDateTime = this.GetNotificationLastTimestamp(errorMessage);

            // With no earlier entry for the message, or no interval available, the message is
            // allowed.
            if (!lastNotificationDateTime.HasValue || !this.GetTimeout().HasValue)
            {
                return false;
            }

            // Example: last notified at 10:00 UTC with a one-hour interval gives 11:00, so a call
            // at 11:05 returns false and the message is allowed, while a call at 10:30 returns
            // true; a call at exactly 11:00 also returns true because the comparison is strict.
            DateTime? nexNotificationDateTime = lastNotificationDateTime + this.GetTimeout();
            var now = DateTime.UtcNow;

            if (nexNotificationDateTime.HasValue && nexNotificationDateTime.Value < now)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Save notification into dataset to prevent error notification spam.
        /// </summary>
        /// <param name="errorMessage">Error message.</param>
        public void SaveNotification(string errorMessage)
        {
            DateTime timeStamp = DateTime.UtcNow;
            var notification = new Notification(this.GetShortText(errorMessage), timeStamp);
            // Works on a copy of the freshly read entries, so the cached dictionary changes only
            // when the write succeeds.
            Dictionary<string, DateTime> notifications = new Dictionary<string, DateTime>(this.GetNotificationDictionary());

            // Removing first lets Add replace an existing key's time instead of throwing on a
            // duplicate key.
            if (notifications.ContainsKey(notification.Message))
            {
                notifications.Remove(notification.Message);
            }

            notifications.Add(notification.Message, notification.Timestamp);
            NotificationsList notificationsList = this.ConvertToNotificationList(notifications);

            // Only a successful write updates the cache; on failure the cache keeps what the last
            // read left there.
            if (this._notificationsWriter.TryWrite(notificationsList, ProductDataPathAccessor.ProductProgramDataPath))
            {
                this.UpdateCachedDictionary(notifications);
            }
        }

        private TimeSpan? GetTimeout()
        {
            // Settings are read only while no interval is held, and a failed read leaves it null
            // so the next call tries again.
            if (!this._notificationTimeout.HasValue && this._settingsReader.TryRead(out DataClassification.DataDiscoveryCoreConfiguration settings, ProductDataPathAccessor.ProductProgramDataPath))
            {
                this._notificationTimeout = settings.MatchingSettings.HealthLogNotificationInterval;
            }

            return this._notificationTimeout;
        }

        private DateTime? GetNotificationLastTimestamp(string message)
        {
            string shortText = this.GetShortText(message);

            if (this.GetNotificationDictionary().TryGetValue(shortText, out DateTime timestampValue))
            {
                return timestampValue;
            }

            return null;
        }

        private string GetShortText(string text)
        {
            var hash = new Hash();
            // Lower-casing before hashing makes keys case-insensitive; a null text throws here.
            return hash.CreateXmlSafeHash(text.ToLower());
        }

        private Dictionary<string, DateTime> GetNotificationDictionary()
        {
            // The file is read on every call and the field is reset first, so a failed read yields
            // an empty dictionary rather than stale entries.
            this._notifications = new Dictionary<string, DateTime>();

            if (this._notificationsReader.TryRead(out NotificationsList notifications, ProductDataPathAccessor.ProductProgramDataPath))
            {
                this._notifications = this.ConvertToNotificationsDictionary(notifications);
            }

            return this._notifications;
        }

        private void UpdateCachedDictionary(Dictionary<string, DateTime> dictionary)
        {
            this._notifications = dictionary;
        }

        private Dictionary<string, DateTime> ConvertToNotificationsDictionary(NotificationsList notifications)
        {
            var result = new Dictionary<string, DateTime>();

            // A missing or empty list gives an empty dictionary.
            if (notifications == null || notifications.Notifications == null || notifications.Notifications.Count == 0)
            {
                return result;
            }

            foreach (Notification notification in notifications.Notifications)
            {
                // Entries without a message are skipped, and for a repeated message the last one
                // in the list wins.
                if (notification.Message == null)
                {
                    continue;
                }

                if (result.ContainsKey(notification.Message))
                {
                    result.Remove(notification.Message);
                }

                result.Add(notification.Message, notification.Timestamp);
            }

            return result;
        }

        /// <summary>
        /// Builds the serializable list form, one Notification per key, so the whole set can be
        /// written back to the file.
        /// </summary>
        private NotificationsList ConvertToNotificationList(Dictionary<string, DateTime> notifications)
        {
            var result = new NotificationsList();

            foreach (KeyValuePair<string, DateTime> notificationKeyValue in notifications)
            {
                var notification = new Notification()
                {
                    Message = notificationKeyValue.Key,
                    Timestamp = notificationKeyValue.Value
                };

                result.Notifications.Add(notification);
            }

            return result;
        }
    }
}
