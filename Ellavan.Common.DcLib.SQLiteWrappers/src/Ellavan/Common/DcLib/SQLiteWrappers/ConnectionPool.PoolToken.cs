namespace Ellavan.Common.DcLib.SQLiteWrappers
{
    public partial class ConnectionPool
    {
        /// <summary>
        /// Marks one lending of a pooled connection; each GetConnection makes a new one and the
        /// wrapper keeps it for its lifetime.
        /// </summary>
        private sealed class PoolToken
        {
        }
    }
}
