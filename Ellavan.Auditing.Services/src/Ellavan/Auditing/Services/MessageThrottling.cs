/*
 * Decides whether a service record should trigger a message-throttling notification and limits
 * sends to about one per configured number of days. Each ProcessEvent loads the settings, checks
 * whether notifications are enabled and whether the interval has passed since the stored last-sent
 * time, and then asks the notifier. After a send the notifier reports as successful, the current
 * UTC time is stored. The settings are also saved if they did not come from a settings file. The
 * timestamp store and the settings manager each use a fixed XML file name in the settings folder,
 * and both are given the sync id.
 */
using System;
using System.IO;
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.Auditing.Services
{
    public class MessageThrottling : IMesageThrottling
    {
        private IMessageThrottlingNotificationStorage messageThrottlingNotificationStorage;
        private IMessageThrottlingNotifier messageThrottlingNotifier;
        private IMessageThrottlingNotificationSettingsManager messageThrottlingNotificationSettingsManager;
        
        public MessageThrottling(string settingsFolderPath, Guid syncId, IMessageThrottlingNotifier notifier)
        {
            messageThrottlingNotifier = notifier;
            var notificationStoragePath = Path.Combine(settingsFolderPath, "EllavanMessageThrottlingNotificationStorage.xml");
            var notificationSettingsPath = Path.Combine(settingsFolderPath, "EllavanMessageThrottlingNotificationSettings.xml");
            
            messageThrottlingNotificationStorage = new MessageThrottlingNotificationStore(notificationStoragePath, syncId);
            messageThrottlingNotificationSettingsManager = new MessageThrottlingSettingsManager(notificationSettingsPath, syncId);
        }

        public void ProcessEvent(ServiceRecord record)
        {
            ProcessPossibleMessageThrottlingIssue(record);
        }

        private void ProcessPossibleMessageThrottlingIssue(ServiceRecord record)
        {
            // Settings are loaded again on every event rather than cached.
            var notificationSettings = messageThrottlingNotificationSettingsManager.Load();
            if (IsThrottlingNotificationsEnabled(notificationSettings))
            {
                TryNotify(record, notificationSettings);
            }
        }

        private bool IsThrottlingNotificationsEnabled(MessageThrottlingNotificationSettings settings)
        {
            if (!settings.NotificationsEnabled)
                return false;

            // With no stored timestamp, as before the first successful notification, a
            // notification is allowed.
            if (!TryLoadLastNotificationTimestamp(out var lastNotificationTimestamp))
                return true;

            if (IsNotificationIntervalPassed(lastNotificationTimestamp, GetCurrentDateTime(), settings.NotificationIntervalInDays))
                return true;

            return false;
        }

        private void TryNotify(ServiceRecord record, MessageThrottlingNotificationSettings settings)
        {
            // The timestamp is stored only when the notifier reports success, so a failed attempt
            // is tried again on the next event.
            if (messageThrottlingNotifier.TryNotify(record))
            {
                StoreTimestampOfLastSentNotification(GetCurrentDateTime());
                EnableNotificationsPermamently(settings);
            }
        }

        private bool TryLoadLastNotificationTimestamp(out DateTime lastNotificationTimestamp)
        {
            return messageThrottlingNotificationStorage.TryLoad(out lastNotificationTimestamp);
        }

        private bool IsNotificationIntervalPassed(DateTime lastTime, DateTime nowTime, int notificationIntervalInDays)
        {
            // Only 95% of the interval must pass, and strictly more than that: 7 days becomes 6.65
            // days, so a check 6 days 16 hours after the last send qualifies.
            var notificationInterval = TimeSpan.FromDays(notificationIntervalInDays * 0.95);
            return nowTime - lastTime > notificationInterval;
        }

        private void StoreTimestampOfLastSentNotification(DateTime utcNow)
        {
            // A failed save is traced and swallowed, so the interval check still sees the old
            // timestamp, or none, and may notify again.
            try
            {
                messageThrottlingNotificationStorage.Save(utcNow);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("Unable to store timestamp of last message throttling notification sent. Error: " + ex.Message);
            }
        }

        private void EnableNotificationsPermamently(MessageThrottlingNotificationSettings settings)
        {
            // Settings that already came from a file are not written back.
            if (settings.HasSettingsFile)
                return;

            try
            {
                messageThrottlingNotificationSettingsManager.Save(settings);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("Unable to enable notifications about message throttilng issues permanently. Error: " + ex.Message);
            }
        }

        private DateTime GetCurrentDateTime()
        {
            // UTC is used both for stored timestamps and for the comparison, so the two are always
            // measured on the same clock.
            return DateTime.UtcNow;
        }
    }
}
