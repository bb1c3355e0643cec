namespace Ellavan.ADA.ExchangeServer.PowershellGuidPaginator.Interfaces
{
    /// <summary>
    /// Defines what methods and properties must be supplied for a paginator depending
    /// on the GUID attribute property
    /// </summary>
    public interface IPowershellGuidPolicy
    {
        /// <summary>
        /// The GUID bounds. <see href="https://docs.microsoft.com/en-us/dotnet/api/system.guid.newguid"/>
        /// and 
        /// <see href="https://en.wikipedia.org/wiki/Universally_unique_identifier"/>
        /// </summary>
        PowershellGuidBounds Bounds { get; }

        /// <summary>
        /// The initial split count. 
        /// </summary>
        uint InitialSplitCount { get; }

        /// <summary>
        /// The maximum result size
        /// </summary>
        uint MaxResultSize { get; }

        /// <summary>
        /// The split count.
        /// </summary>
        uint SplitCount { get; }
    }
}
