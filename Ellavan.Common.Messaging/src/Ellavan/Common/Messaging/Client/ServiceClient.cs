/*
 * Opens the named service once through CServiceClient.OpenACService and hands that single
 * processor to every ClientSession it creates. Disposing the client disposes the processor that
 * all its sessions share.
 */
using Ellavan.AuditCore;

namespace Ellavan.Common.Messaging.Client
{
    public class ServiceClient : System.IDisposable
    {
        readonly IRequestProcessor m_processor;

        public ServiceClient(string serviceName)
        {
            m_processor = CServiceClient.OpenACService(serviceName);
        }

        /// <summary>
        /// The cast throws InvalidCastException if the processor does not implement IDisposable.
        /// </summary>
        public void Dispose()
        {
            ((System.IDisposable)m_processor).Dispose();
        }

        public ClientSession OpenSession()
        {
            return new ClientSession(m_processor);
        }
    }
}
