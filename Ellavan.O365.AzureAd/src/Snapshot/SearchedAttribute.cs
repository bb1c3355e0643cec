namespace Ellavan.O365.AzureAd.Snapshot
{
    /// <summary>
    /// Attributes that a search request can filter on.
    /// </summary>
    public enum SearchedAttribute
    {
        ObjectId,
        GroupType,
        ObjectType,
        // Lost from the tree: the attribute RealTimeDBStorage searches by (with the value "userguid").
        csvObjectID,
    }
}
