namespace Ellavan.DDC.TransportApi
{
    /// <summary>
    /// Names in the data node every command answers with.
    /// </summary>
    public static class CommandDataPaths
    {
        /// <summary>
        /// The data node's name; DataVersionAttr is its node type.
        /// </summary>
        public const string DataNode = "Data";
        public const string DataVersionAttr = "1";
        public const string QsVersionAttr = "QsVersion";
        /// <summary>
        /// The same name is read back from the next request's "continuationToken" parameter.
        /// </summary>
        public const string ContinuationToken = "ContinuationToken";
        public const string DatabaseRebuiltSinceLastRequest = "DatabaseRebuiltSinceLastRequest";
    }
}
