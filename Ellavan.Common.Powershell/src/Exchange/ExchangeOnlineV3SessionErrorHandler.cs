/*
 * Logs the exception's details, then matches its full text against known messages before anything
 * else. An invalid-security-token message counts as handled with no further action. A
 * client-failure message leads to disposing and reopening the connection. Anything not handled
 * this way goes to the inherited V2 handling.
 */
using System;
using System.Diagnostics;

namespace Ellavan.Common.Powershell.Exchange
{
    internal class ExchangeOnlineV3SessionErrorHandler : ExchangeOnlineV2SessionErrorHandler
    {

        internal override void Handle(Exception ex, ExchangeOnlineConnection connection = null)
        {
            // ToString includes the inner exceptions and stack trace, so the Contains checks below
            // match text anywhere in the chain, not only in ex.Message.
            var message = ex.ToString();
            var exceptionType = ex.GetType().ToString();
            Trace.TraceInformation($"Exception: {message}");
            Trace.TraceInformation($"Message: {ex.Message}");
            Trace.TraceInformation($"Exception type: {exceptionType}");
            Trace.TraceInformation($"Stack trace: {ex.StackTrace}");
            Trace.TraceInformation($"Inner exception: {ex.InnerException}");
            Trace.TraceInformation($"HResult: {ex.HResult.ToString()}");

            var handled = false;

            // Setting handled here means the connection is left as it is and base.Handle never
            // runs for this case.
            if (message.Contains("The security token included in the request is invalid"))
            {
                Trace.TraceInformation("Access token expired");
                handled = true;
            }
            else if (message.Contains("The client failed with the following exception"))
            {
                Trace.TraceInformation("The client failed with the following exception");
                
                // Counts as handled only if the reopen succeeded; a null connection or a failed
                // Dispose/Open falls through to base.Handle.
                handled = HandleFailedClient(connection);
            }

            if (handled)
            {
                return;
            }

            Trace.TraceInformation("Run base Handle");
            base.Handle(ex, connection);
        }

        /// <summary>
        /// Reopens the same connection object in place; any exception from Dispose or Open is
        /// logged and turned into false instead of propagating.
        /// </summary>
        private static bool HandleFailedClient(IPowershellConnection connection)
        {
            Trace.TraceInformation("HandleFailedClient (x && y) || z");
            if (connection is null)
            {
                return false;
            }

            try
            {
                connection.Dispose();
                Trace.TraceInformation("connection.Dispose()");
                connection.Open();
                Trace.TraceInformation("connection.Open()");
                return true;
            }
            catch (Exception e)
            {
                Trace.TraceError($"Open connection failed: {e}");
                return false;
            }
        }
    }
}
