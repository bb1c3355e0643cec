/*
 * Polls a Graph connection until a listing call succeeds or a time budget runs out. WaitForAccess
 * first sleeps 30 seconds, then starts a tracker of maxTimeSeconds and repeats a burst of three
 * TestConnection calls. Any failure in a burst logs the message, waits waitTimeSeconds and starts
 * a new burst. TestConnection is the single probe used here, and it also serves callers that want
 * a boolean instead of an exception.
 */
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.Common;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureApi.Resources;
using Ellavan.Common.AzureApiHelper;

namespace Ellavan.Common.MsGraphConnectionHelper.Connection
{
    public class MsGraphConnectionTestUtils
    {
        public static void WaitForAccess<T>(GraphApiConnectionBase graphConnection, IGraphObjectsApi<T> graphObject, int maxTimeSeconds = 900, int waitTimeSeconds = 5, ApiEndpointConfig apiEndpointConfig = null) where T : IGraphObject
        {
            Trace.TraceInformation("Trying to access  " + graphConnection.CloudConnection.ClientId + ".");
            Trace.TraceInformation("Wait for propagation...");
            Thread.Sleep(30 * 1000);
            // The budget starts after the initial 30-second sleep, so with the defaults the total
            // wait can reach about 930 seconds plus the time spent in the calls.
            var timeout = new Ellavan.Common.AzureApiHelper.TimeoutTracker(maxTimeSeconds * 1000);
            timeout.Start();
            while (!timeout.IsExpired)
            {
                try
                {
                    // All three probes, spaced 547 ms and 1313 ms apart, must pass within one
                    // burst before access counts as established.
                    TestConnection(graphObject, graphConnection);
                    Thread.Sleep(547);
                    TestConnection(graphObject, graphConnection);
                    Thread.Sleep(1313);
                    TestConnection(graphObject, graphConnection);
                    Trace.TraceInformation("Trying to access  " + graphConnection.CloudConnection.ClientId + " succeeded.");
                    return;
                }
                catch (Exception e)
                {
                    Trace.TraceInformation("Unable to access API: " + e.Message);
                    Thread.Sleep(waitTimeSeconds * 1000);
                }
            }
            timeout.Pause();
            if (timeout.IsExpired)
            {
                Trace.TraceInformation("Waited for " + maxTimeSeconds);
                Trace.TraceError("Access Timeout");
                throw new Exception(AzureAPIResources.AzureUnexpectedError);
            }
            else
            {
                Trace.TraceInformation("Trying to access  " + graphConnection.CloudConnection.ClientId + " succeeded.");
            }
        }

        public static bool TestConnection<T>(IGraphObjectsApi<T> graphObject, IGraphApiConnection connection, bool throwException = true) where T : IGraphObject
        {
            try
            {
                // Any() enumerates the result up to its first item, so errors raised while
                // fetching surface inside this try.
                graphObject.GetAll(connection).Any();
                return true;
            }
            catch (Exception e)
            {
                Trace.TraceInformation("Got exception " + e.ToString());
                // When throwException is false, failures are only logged and reported as false.
                if (throwException) throw;
                return false;
            }
        }
    }
}
