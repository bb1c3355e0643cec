/*
 * Builds a one-line text summary of a SqlEvent from its event id, server name and event sequence.
 */
using System;
using System.Data.SqlClient;

using Logger = Ellavan.Common.Logger;


namespace Ellavan.SQLA.EventsLibrary.Common
{
    public static class SqlEventHelper
    {
        /// <summary>
        /// Extension method called as sqlEvent.Str(); a null sqlEvent throws on property access.
        /// </summary>
        public static string Str(this SqlEvent sqlEvent)
        {
            return String.Format("EventID : {0} , Server Name : {1}, event sequence : {2}", sqlEvent.EventId, sqlEvent.ServerName, sqlEvent.EventSequence);
        }
    }
}
