/*
 * Holds a summary-collection flag and the collector settings for real-time collection. Settings
 * can only be set through the constructor. The parameterless constructor leaves it as a new
 * AzureAdCollectorSettings.
 */
namespace Ellavan.O365.AzureAd
{
    public class RealTimeCollectionSettings
    {
        private bool _summaryDataCollection;
        private AzureAdCollectorSettings _settings = new AzureAdCollectorSettings();
        public RealTimeCollectionSettings()
        {

        }
        /// <summary>
        /// Passing null replaces the default settings object, so Settings then returns null.
        /// </summary>
        public RealTimeCollectionSettings(AzureAdCollectorSettings settings)
        {
            SetSettings(settings);
        }

        public bool SummaryDataCollection
        {
            get { return _summaryDataCollection; }
            set { _summaryDataCollection = value; }
        }

        public AzureAdCollectorSettings Settings
        {
            get { return _settings; }
        }

        private void SetSettings(AzureAdCollectorSettings value)
        {
            _settings = value;
        }
    }
}
