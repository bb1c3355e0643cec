/*
 * Builds error log events for failing to add, remove, upgrade or validate a configuration item,
 * each from the item name and the error text, and a warning event for a duplicate item.
 */
namespace Ellavan.Spa.Common.Core.Logging
{
    public interface IConfigSynchronizerLogEventFactory
    {
        LogEventInfo GetAddItemError(string itemName, string errorMsg);
        LogEventInfo GetRemoveItemError(string itemName, string errorMsg);
        LogEventInfo GetUpgradeItemError(string itemName, string errorMsg);
        LogEventInfo GetValidateItemError(string itemName, string errorMsg);
        LogEventInfo GetDuplicateItemWarning(string itemName);
    }
}
