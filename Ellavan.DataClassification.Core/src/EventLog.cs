namespace Ellavan.DataClassification.Core
{
    /// <summary>
    /// Texts of the settings reader's log entries, as their names give them.
    /// </summary>
    internal static class EventLog
    {
        public const string DataClassificationSettingsReader_ReadSettings__0__1_TException_has_occurred = "{0}: {1} Exception has occurred: {2}";
        public const string DataClassificationSettingsReader_ReadSettings = "DataClassificationSettingsReader.ReadSettings";
        public const string DataClassificationSettingsReader_ReadSettings_Object_to_be_classified_on_settings_reading_were_not_cleared_ = "Objects to be classified were not cleared on settings reading.";
        public const string DataClassificationSettingsReader_ReadSettings_DataClassification_download_settings_notification_was_not_configured = "DataClassification download settings notification was not configured: ";
        public const string DataClassificationSettingsReader_SettingsWatcherOnChanegedHandler_An_exception_has_occurred_while_trying_to_download_data_classification_settings = "An exception has occurred while trying to download data classification settings: {0}";
    }
}
