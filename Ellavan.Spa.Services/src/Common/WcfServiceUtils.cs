// Written from its caller (ConfigurationSynchronizer: the dispose strategy of a wrapped service, which
// is either a WCF client channel or a local service object).
using System;
using System.ServiceModel;

namespace Ellavan.Spa.Common.Services
{
    internal static class WcfServiceUtils
    {
        /// <summary>
        /// Closes a WCF channel (aborting it when it is faulted or the close fails); any other
        /// disposable service is disposed. Nothing is done on a finalizer pass.
        /// </summary>
        public static void DisposeService<TService>(TService service, bool disposing)
        {
            if (!disposing || service == null)
                return;
            if (service is ICommunicationObject channel)
            {
                try
                {
                    if (channel.State == CommunicationState.Faulted)
                        channel.Abort();
                    else
                        channel.Close();
                }
                catch (CommunicationException)
                {
                    channel.Abort();
                }
                catch (TimeoutException)
                {
                    channel.Abort();
                }
                return;
            }
            (service as IDisposable)?.Dispose();
        }
    }
}
