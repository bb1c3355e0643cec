/*
 * Sends a request on a fresh session and resends it on that same session while the response is
 * Busy. It sleeps PollingInterval between attempts until another state arrives, cancellation is
 * seen or OperationTimeout expires. On cancellation it sends Cancel on the session and then throws
 * OperationCanceledException.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Ellavan.Common.Messaging.Client
{
    public class ServicePollClient : IDisposable
    {
        readonly ServiceClient m_client;

        public ServicePollClient(string serviceName)
        {
            m_client = new ServiceClient(serviceName);
        }

        public ServiceResponse SendRequest(ServiceRequest request)
        {
            // The token's source is never cancelled, so only a non-busy state or the timeout ends
            // polling.
            return SendRequest(request, new CancellationTokenSource().Token);
        }

        public ServiceResponse SendRequest(ServiceRequest request, CancellationToken cancellationToken)
        {
            Trace.TraceInformation(@"transfering request {0}", request.Command.Name);
            var session = m_client.OpenSession();
            // The timeout is measured in whole milliseconds; the one-day default is 86,400,000.
            var timeout = new TimeoutTimer((int)request.Options.OperationTimeout.TotalMilliseconds);
            timeout.StartTimer();
            var serviceResponse = session.SendRequest(request);
            while (serviceResponse.State == ServiceResponseState.Busy && !cancellationToken.IsCancellationRequested)
            {
                if (request.Options.PollingInterval.TotalMilliseconds >= 0)
                {
                    Thread.Sleep(request.Options.PollingInterval);
                }

                if (!cancellationToken.IsCancellationRequested)
                {
                    serviceResponse = session.SendRequest(request);
                }

                // Expiry is checked only after each sleep and resend, so a call can overrun by up
                // to one polling interval plus one round trip.
                if (timeout.IsExpired())
                {
                    throw new TimeoutException(@"Operation timed out.");
                }
            }

            // The last Busy response is discarded. Cancel throws OperationException if no earlier
            // response supplied a session id.
            if (cancellationToken.IsCancellationRequested)
            {
                Trace.TraceInformation(@"cancelling request {0}", request.Command.Name);
                session.Cancel();
                cancellationToken.ThrowIfCancellationRequested();
            }

            return serviceResponse;
        }

        public void Dispose()
        {
            m_client.Dispose();
        }
    }
}
