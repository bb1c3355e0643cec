namespace Ellavan.Common.DcLib.SQLiteWrappers
{
    /// <summary>
    /// Opens connections as the base provider does: the settings' connection string, timeout and
    /// pragmas, with SQLite's own logging left as it is (CustomConnectionProvider is the one with a
    /// log handler).
    /// </summary>
    public class DefaultConnectionProvider : ConnectionProviderBase
    {
        public DefaultConnectionProvider(DbConnectionSettings connSet)
            : base(connSet)
        {
        }
    }
}
