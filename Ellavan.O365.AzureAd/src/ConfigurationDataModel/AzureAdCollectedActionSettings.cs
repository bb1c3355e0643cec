/*
 * Holds two switches for collecting failed and successful logons; both start false until set.
 */
using System.Xml.Serialization;

namespace Ellavan.O365.AzureAd.ConfigurationDataModel
{
    public class AzureAdCollectedActionSettings
    {
        private bool _failedLogons;
        private bool _successfulLogons;

        public bool FailedLogons
        {
            get { return _failedLogons; }
            set { _failedLogons = value; }
        }

        public bool SuccessfulLogons
        {
            get { return _successfulLogons; }
            set { _successfulLogons = value; }
        }
    }
}
