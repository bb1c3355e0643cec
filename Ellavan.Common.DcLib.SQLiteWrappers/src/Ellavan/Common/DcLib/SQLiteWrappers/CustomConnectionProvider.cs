/*
 * Creates connections the way the base provider does, then routes SQLite's log to the supplied
 * handler and turns on extended result codes for each new connection.
 */
using System;
using System.Data.SQLite;

namespace Ellavan.Common.DcLib.SQLiteWrappers
{
    public class CustomConnectionProvider : ConnectionProviderBase
    {
        private readonly Action<object, LogEventArgs> p_logHandler;

        public CustomConnectionProvider(DbConnectionSettings connSet, Action<object, LogEventArgs> handler)
            : base(connSet)
        {
            p_logHandler = handler;
        }

        public override SQLiteConnection CreateConnection()
        {
            SQLiteConnection result = null;
            result = base.CreateConnection();
            SQLiteLog.RemoveDefaultHandler();
            // Unsubscribing first leaves exactly one subscription of this provider's handler
            // however many connections it creates. SQLiteLog.Log is static, so both the removal
            // and the subscription apply process-wide.
            SQLiteLog.Log -= new SQLiteLogEventHandler(ConnectionLogEventHandler);
            SQLiteLog.Log += new SQLiteLogEventHandler(ConnectionLogEventHandler);
            result.SetExtendedResultCodes(true);

            return result;
        }

        private void ConnectionLogEventHandler(object sender, LogEventArgs e)
        {
            p_logHandler(sender, e);
        }
    }
}
