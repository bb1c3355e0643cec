using ClientConstants = Ellavan.Interop.EmailNotificationClient.Constants;

namespace Ellavan.O365.Teams.Changes.Delivery.Email
{
    public partial class EmailSender
    {
        /// <summary>
        /// The e-mail client component, by the name 053 MailSender loads it under.
        /// </summary>
        private const string EmailNotificationClientComponentName = "XMLMailSender.EmailNotificationClient";

        /// <summary>
        /// Names and values of the client's send result node (096 EmailNotificationClient.Constants).
        /// </summary>
        private const string SendMessageResultAttributeName = ClientConstants.AttrSendEmailResult;
        private const string ErrorCodeAttributeName = ClientConstants.AttrErrorCode;
        private const string RecipientsStatusNodeName = ClientConstants.NodeSendEmailDetails;
        private const string NoErrorMessage = ClientConstants.SendEmailSuccededForAddress;
        private const string AcceptedForDeliveryStatusString = ClientConstants.ResultAcceptedValue;
        private const string ClientIsBusy = ClientConstants.ResultBusyValue;
        private const string ErrorStatusString = ClientConstants.ResultErrorValue;
    }
}
