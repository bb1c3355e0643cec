/*
 * Bundles a command with its options. Both are created with the request and exposed without
 * setters, so callers fill them in place.
 */
namespace Ellavan.Common.Messaging.Client
{
    public class ServiceRequest
    {
        readonly Command m_command = new Command();
        readonly ServiceRequestOptions m_options = new ServiceRequestOptions();

        public Command Command
        {
            get { return m_command; }
        }

        public ServiceRequestOptions Options
        {
            get { return m_options; }
        }
    }
}
