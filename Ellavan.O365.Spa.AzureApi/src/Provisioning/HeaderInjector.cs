/*
 * WCF client message inspector that adds two headers to every outgoing request. The user identity
 * header carries a bearer token asked from the provider on each message. The client version header
 * carries a fixed client id and the current service API version. Replies are left untouched, and
 * no correlation state is returned.
 */
using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace Ellavan.O365.Spa.AzureApi.Provisioning
{
    internal class HeaderInjector : IClientMessageInspector
    {
        private IBearerHeaderProvider bearerHeaderProvider;
        /// <summary>
        /// Always Guid.Empty; nothing assigns it after construction.
        /// </summary>
        private readonly Guid clientId = System.Guid.Empty;

        internal HeaderInjector(IBearerHeaderProvider bearerProvider)
        {
            bearerHeaderProvider = bearerProvider;
        }

        public void AfterReceiveReply(ref Message reply, object correlationState) { }

        public object BeforeSendRequest(ref Message request, System.ServiceModel.IClientChannel channel)
        {
            UserIdentityHeader header = new UserIdentityHeader();
            header.BearerToken = bearerHeaderProvider.GetBearerHeader();

            MessageHeader userIdHeader = MessageHeader.CreateHeader("UserIdentityHeader", "http://provisioning.microsoftonline.com/", header);
            request.Headers.Add(userIdHeader);

            ClientVersionHeader clientVersionHeader = new ClientVersionHeader();
            clientVersionHeader.ClientId = clientId;
            clientVersionHeader.Version = Provisioning.ServiceAPIVersion.CURRENT;
            request.Headers.Add(MessageHeader.CreateHeader("ClientVersionHeader", "http://provisioning.microsoftonline.com/", clientVersionHeader));

            return null;
        }
    };
}
