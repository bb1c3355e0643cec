/*
 * Confirms that a newly set up app can reach Microsoft Graph. WaitForAccess sleeps 30 seconds,
 * then loops until a timeout. Each round opens a Graph connection and runs TestConnection three
 * times with short pauses. A failure is traced and retried after waitTimeSeconds. TestConnection
 * treats a connection as working when listing organizations succeeds.
 */
using System;
using System.Linq;
using System.Threading;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.AzureApi.GraphApi.Helpers;
using Ellavan.Common.AzureApi.Resources;
using Ellavan.Common.AzureAd;
using Ellavan.Common.NationalClouds;

namespace Ellavan.Common.AzureApiHelper.AzureADConnectionFactory
{
    public class ConnectionTestUtils
    {
        public static void WaitForAccess(IAuthenticatedClient cc,
            IGraphApiConnectionFactory graphConnectionFactory,
            int maxTimeSeconds = 900, int waitTimeSeconds = 5,
            Ellavan.Common.AzureAd.ApiEndpointConfig apiEndpointConfig = null)
        {
            System.Diagnostics.Trace.TraceInformation($"ConnectionTestUtils::WaitForAccess() : Waiting for access to app {cc.ClientId}....");

            System.Diagnostics.Trace
                .TraceInformation($"Sleeping 30 seconds before testing to avoid known spurious errors");
            Thread.Sleep(30 * 1000);

            // The default 900 seconds gives a 900000 ms budget, and the 30-second sleep before it
            // is not counted.
            TimeoutTracker timeout = new TimeoutTracker(maxTimeSeconds * 1000);

            timeout.Start();
            while (!timeout.IsExpired)
            {
                try
                {
                    var api = graphConnectionFactory.GetGraphApiConnection(cc, DefaultApiEndpointConfigFactory.Validate(apiEndpointConfig));

                    // Success needs three passing tests in a row, 547 ms and 1313 ms apart. Any
                    // failure starts a new round with a new connection.
                    ConnectionTestUtils.TestConnection(api);
                    System.Threading.Thread.Sleep(547);
                    ConnectionTestUtils.TestConnection(api);
                    System.Threading.Thread.Sleep(1313);

                    ConnectionTestUtils.TestConnection(api);
                    System.Diagnostics.Trace.TraceInformation($"ConnectionTestUtils::WaitForAccess() : Access to app {cc.ClientId} is confirmed.");

                    return;
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceInformation($"ConnectionTestUtils::WaitForAccess() : Failed to get org : " + ex.Message);
                    // With the default of 5, a retry starts about 5 seconds after each failed
                    // attempt, until the budget runs out.
                    System.Threading.Thread.Sleep(waitTimeSeconds * 1000);
                }
            }

            // The loop ends only by return or by expiry, so reaching this point normally means
            // expiry and the exception below.
            timeout.Pause();
            if (timeout.IsExpired)
            {
                System.Diagnostics.Trace.TraceInformation($"ConnectionTestUtils::WaitForAccess() : cannot not gain permissions of app in " + maxTimeSeconds.ToString());
                System.Diagnostics.Trace.TraceError("ConnectionFactory::CreateCloudConnection : Unable to test app.");
                throw new Exception(AzureAPIResources.AzureUnexpectedError);
            }
            else
            {
                System.Diagnostics.Trace.TraceInformation($"ConnectionTestUtils::WaitForAccess() : Access to app {cc.ClientId} is confirmed.");
            }
        }

        public static bool TestConnection(IGraphApiConnection graphApi, bool throwException = true)
        {
            try
            {
                // Any() makes sure the result is read, and its value is not used.
                GraphObjectsHelper.GetAll<IOrganization>(graphApi).Any();
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceInformation($"ConnectionTestUtils::TestConnection() : Failed connection test with Exception {ex.ToString()}");
                // By default the exception is rethrown after tracing; passing false returns false
                // instead.
                if (throwException) throw;
                return false;
            }
        }
    }
}
