namespace Ellavan.ADA.Common
{
    /// <summary>
    /// Stand-in for the trace-prefix strings, whose texts are not in the tree: each prefix is its key's name.
    /// </summary>
    public static class TracePrefixes
    {
        public const string DB_MODEL_ERROR_PREFIX = "DB_MODEL_ERROR_PREFIX";
        public const string SNAPSHOT_LOAD_PREFIX = "SNAPSHOT_LOAD_PREFIX";
    }
}
