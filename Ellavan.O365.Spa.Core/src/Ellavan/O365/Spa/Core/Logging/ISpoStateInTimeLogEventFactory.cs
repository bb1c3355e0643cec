/*
 * Extends the common state-in-time event factory with classification error events for containers
 * and items; the two item overloads differ only in whether the item's value is passed.
 */
namespace Ellavan.O365.Spa.Core.Logging
{
    public interface ISpoStateInTimeLogEventFactory : Ellavan.Spa.Common.Core.Logging.IStateInTimeLogEventFactory
    {
        Ellavan.Spa.Common.Core.Logging.LogEventInfo GetContainerClassificationError(string error);
        Ellavan.Spa.Common.Core.Logging.LogEventInfo GetItemClassificationError(string itemValue, string error);
        Ellavan.Spa.Common.Core.Logging.LogEventInfo GetItemClassificationError(string error);
    }
}
