/*
 * Holds the event source chosen for an events collector.
 */
namespace Ellavan.O365.AzureAd
{
    public sealed class EventsCollectorSettings
    {
        public EventSource EventSource { get; set; }
    }
}
