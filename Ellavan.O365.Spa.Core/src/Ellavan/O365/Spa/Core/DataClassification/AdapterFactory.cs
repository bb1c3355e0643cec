using Ellavan.Common.SitLib.Utils;

namespace Ellavan.O365.Spa.Core.DataClassification
{
    /// <summary>
    /// Represents a class that hold methods that creates data classifier adapters.
    /// </summary>
    public static class AdapterFactory
    {
        /// <summary>
        /// Creates the specified logger.
        /// </summary>
        /// <param name="ilog">The logger.</param>
        /// <returns>The new data classifier adapter.</returns>
        public static ILog Create(global::Common.Logging.ILog ilog)
        {
            // Wraps the Common.Logging logger in the data classifier's own logging interface.
            return new LogAdapter(ilog);
        }
    }
}
