/*
 * Loads and saves message-throttling notification settings through a synchronized, backup-capable
 * settings file storage, falling back to defaults when nothing can be loaded.
 */
using System;
using Ellavan.Auditing.Services;

sealed class MessageThrottlingSettingsManager : IMessageThrottlingNotificationSettingsManager
{
    private readonly string _appData;
    private readonly ISettingsStorage<MessageThrottlingNotificationSettings> _settingsFile;

    public MessageThrottlingSettingsManager(string appData, Guid silentProcessId)
    {
        _appData = appData;
        // The storage name is the fixed prefix followed directly by the process id, so each silent
        // process gets its own settings.
        var settingsFilePath = string.Format("{0}{1}", "MessageThrottlingNotificationSettings", silentProcessId);
        _settingsFile = new SynchronizedSettingsFileStorage<MessageThrottlingNotificationSettings>(new SettingsFileBackupStorage<MessageThrottlingNotificationSettings>(), settingsFilePath);
    }

    private string SettingsFilePath()
    {
        // Load and Save both pass the app-data value given to the constructor as the path.
        return _appData;
    }

    public MessageThrottlingNotificationSettings Load()
    {
        MessageThrottlingNotificationSettings settings;

        if (_settingsFile.TryLoad(SettingsFilePath(), out settings))
        {
            settings.HasSettingsFile = true;

            // A positive interval forces notifications on; zero or a negative interval keeps the
            // loaded flag.
            if (settings.NotificationIntervalInDays > 0)
            {
                settings.NotificationsEnabled = true;
            }

            return settings;
        }

        return CreateDefaultSettings();
    }

    private MessageThrottlingNotificationSettings CreateDefaultSettings()
    {
        // Defaults: notifications on every 1 day, marked as not coming from a file.
        return new MessageThrottlingNotificationSettings
                   {
                       HasSettingsFile = false,
                       NotificationsEnabled = true,
                       NotificationIntervalInDays = 1
                   };
    }

    public void Save(MessageThrottlingNotificationSettings settings)
    {
        _settingsFile.Save(SettingsFilePath(), settings);
    }
}
