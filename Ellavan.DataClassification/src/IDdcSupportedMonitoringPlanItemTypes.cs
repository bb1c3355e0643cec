namespace Ellavan.DataClassification
{
    ///<summary>
    ///Provides methods to work with monitoring plan items.
    ///</summary>
    public interface IDdcSupportedMonitoringPlanItemTypes
    {
        ///<summary>
        ///Returns true if the monitoring plan items of this type are supported, otherwise - false.
        ///</summary>
        bool HasSupportedItemType(string itemType);

        ///<summary>
        ///Converts core monitoring plan item type to specific DDC integer set.
        ///</summary>
        int ConvertTo(MonitoringPlanItem mpItem);

        ///<summary>
        ///Converts DDC item type to core string set.
        ///</summary>
        string ConvertTo(int itemType);
    }
}
