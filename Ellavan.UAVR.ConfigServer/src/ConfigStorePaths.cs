namespace Ellavan.UAVR.ConfigServer
{
  /// <summary>
  /// Defines the constants to use when interacting with the configuration store.
  /// </summary>
  public static class ConfigStorePaths
  {
    /// <summary>
    /// The root node for audit item definitions for a computer collection.
    /// </summary>
    public const string ComputerCollectionItemsNode = "ScopeItems";

    /// <summary>
    /// The constant value for a "computer" source audit item type.
    /// </summary>
    public const string ComputerNameSourceType = "computer";

    /// <summary>
    /// The attribute name for the computer name.
    /// </summary>
    public const string ComputerNameSourceNameAttribute = "audit_item_value";

    /// <summary>
    /// The constant value for an "Active Directory" source audit item type.
    /// </summary>
    public const string ADContainerSourceType = "ad_container";

    /// <summary>
    /// The attribute name for the container canonical name.
    /// </summary>
    public const string ADContainerSourceCanonicalNameAttribute = "CanonicalName";

    /// <summary>
    /// The attribute name for performing queries asynchronously on the server, in parallel.
    /// </summary>
    public const string ADContainerSourceAsynchronousAttribute = "Asynchronous";

    /// <summary>
    /// The attribute used to specify the paging size for queries in Active Directory.
    /// </summary>
    public const string ADContainerSourcePageSizeAttribute = "PageSize";

    /// <summary>
    /// The attribute used to specify the query timeout for queries in Active Directory.
    /// </summary>
    public const string ADContainerSourceTimeoutAttribute = "Timeout";

    /// <summary>
    /// The attribute used to specify the containers to exclude when querying Active Directory.
    /// </summary>
    public const string ADContainerSourceExcludeContainersAttribute = "ExcludeContainers";

    /// <summary>
    /// The attribute used to specify whether only audited computers should be included in results.
    /// </summary>
    public const string ADContainerSourceComputerTypeAttribute = "ComputerType";

    /// <summary>
    /// The constant value for an "IP Range" source audit item type.
    /// </summary>
    public const string IPRangeSourceType = "ip_range";

    /// <summary>
    /// The child node containing the excluded ranges for an IP range item. 
    /// </summary>
    public const string IPRangeSourceExcludeRangesNode = "excluded_ip_data";

    /// <summary>
    /// The attribute name for the start of an IP range.
    /// </summary>
    public const string IPRangeSourceStartIPAttribute = "start_ip";

    /// <summary>
    /// The attribute name for the end of an IP range.
    /// </summary>
    public const string IPRangeSourceEndIPAttribute = "end_ip";
  }  
}
