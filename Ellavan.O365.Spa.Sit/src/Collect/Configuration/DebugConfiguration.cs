/*
 * Holds three debug settings for list item processing as plain fields with no validation, so a new
 * instance has zero and false, while CollectConfiguration.GetDefault sets both integers to -1.
 */
namespace Ellavan.O365.Spa.Sit.Collect.Configuration
{
    public class DebugConfiguration
    {
        private int _maxListItems;
        private bool _traceListItemsMetrics;
        private int _minListItemsStat;

        public int MaxListItems
        {
            get => _maxListItems;
            set => _maxListItems = value; 
        }
        public bool TraceListItemsMetrics
        {
            get => _traceListItemsMetrics;
            set => _traceListItemsMetrics = value;
        }
        public int MinListItemsStats
        {
            get => _minListItemsStat;
            set => _minListItemsStat = value;
        }
    }
}
