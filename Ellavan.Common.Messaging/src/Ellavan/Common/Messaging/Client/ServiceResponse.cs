/*
 * Holds a response state and an IACNode body behind read-only public properties; only code in the
 * same assembly can change them, through SetState and SetBody.
 */
using Ellavan.AuditCore;

namespace Ellavan.Common.Messaging.Client
{
    public class ServiceResponse
    {
        private ServiceResponseState state;
        private IACNode body;

        public ServiceResponseState State
        {
            get { return state; }
        }

        internal void SetState(ServiceResponseState value)
        {
            state = value;
        }

        public IACNode Body
        {
            get { return body; }
        }

        internal void SetBody(IACNode value)
        {
            body = value;
        }
    }
}
