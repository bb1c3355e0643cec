namespace Ellavan.Common.DataPathResolver
{
    /// <summary>
    /// Class contains data path suffixes for specific data path types
    /// </summary>
    public static class WellKnownDataPath
    {
        /// <summary>
        /// Data paths may be accessed by specific keys
        /// This key returns suffix path to logs
        /// </summary>
        static readonly string datapathLogs = @"Logs";

        /// <summary>
        /// Data paths may be accessed by specific keys
        /// This key returns suffix path to short_term ActivityRecords
        /// </summary>
        static readonly string datapathShortTerm = @"Data\short_term";

        /// <summary>
        /// Logs path
        /// </summary>
        public static string Logs
        {
            get { return datapathLogs; }
        }

        /// <summary>
        /// Short term path
        /// </summary>
        public static string ShortTerm
        {
            get { return datapathShortTerm; }
        }
    }
}
