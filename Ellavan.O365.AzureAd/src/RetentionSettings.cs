/*
 * Holds retention periods in days, defaulting to 30 for changes and state-in-time data and 7 for
 * service records.
 */
namespace Ellavan.O365.AzureAd
{

    /// <summary>
    /// Retention settings
    /// </summary>
    public class RetentionSettings
    {
        public int ChangesRetentionDays { get; set; } = 30;
        public int StateInTimeRetentionDays { get; set; } = 30;
        public int ServiceRecordsRetentionDays { get; set; } = 7;
    }
}
