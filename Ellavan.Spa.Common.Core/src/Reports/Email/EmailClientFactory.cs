/*
 * Creation policy that asks ComponentsFactory for an IEmailNotificationClient registered under a
 * fixed component id, and returns whatever instance the factory resolves.
 */
using Ellavan.Interop;
using Ellavan.Interop.Interfaces;

namespace Ellavan.Spa.Common.Core.Reports.Email
{
    internal class EmailClientFactory : ICreationPolicy<IEmailNotificationClient>
    {
        private const string EmailNotificationClientId = "<email-notification-client-id>";

        public IEmailNotificationClient Create()
        {
            return ComponentsFactory.GetInstance<IEmailNotificationClient>(EmailNotificationClientId);
        }
    }
}
