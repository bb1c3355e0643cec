/*
 * Loads and saves message-throttling notification settings through a synchronized storage wrapped
 * around a backup file storage. When nothing loads, Load returns defaults: notifications enabled
 * every 3 days and no settings file. Save writes to the same path Load reads.
 */
using Ellavan.Auditing.Services;
using Ellavan.O365.CloudServices;
using System;
// The same settings stand in Ellavan.Auditing.Services under this name (3/3 members).
using NotificationSettings = Ellavan.Auditing.Services.MessageThrottlingNotificationSettings;

internal sealed class NotificationSettingsStore
{
    private readonly string fileNameBase;
    private readonly ISettingsStorage<NotificationSettings> settingsStorage;

    public NotificationSettingsStore(string directory, Guid subscriptionId)
    {
        fileNameBase = directory;

        // The file name carries the subscription id and goes to the storage wrapper, while the
        // path given to TryLoad and Save comes from GetSettingsFilePath.
        string settingsFileName =
			$"AccessTokenSettings\\{nameof(NotificationSettings)}_{subscriptionId}.xml";
		settingsStorage = new SynchronizedSettingsFileStorage<NotificationSettings>(
			new SettingsFileBackupStorage<NotificationSettings>(), settingsFileName);

    }

    public NotificationSettings Load()
    {
        if (settingsStorage.TryLoad(GetSettingsFilePath(), out NotificationSettings settings))
        {
            settings.HasSettingsFile = true;

            // A positive interval forces notifications on. With an interval of 0 or below, the
            // loaded NotificationsEnabled value stays as read.
            if (settings.NotificationIntervalInDays > 0)
            {
                settings.NotificationsEnabled = true;
            }

            return settings;
        }

        return GetDefaultNotificationSettings();
    }
	/// <summary>
	/// Used only when TryLoad fails; HasSettingsFile set to false marks these values as defaults,
	/// not saved settings.
	/// </summary>
	private NotificationSettings GetDefaultNotificationSettings()
    {
        return new NotificationSettings
        {
            HasSettingsFile = false,
            NotificationsEnabled = true,
            NotificationIntervalInDays = 3
        };

    }

    public void Save(NotificationSettings settings)
    {
        settingsStorage.Save(GetSettingsFilePath(), settings);
    }

    private string GetSettingsFilePath()
    {
		// The file name is fixed and does not depend on subscriptionId.
		return System.IO.Path.Combine(fileNameBase, "NotificationSettings.xml");
			
    }

}
