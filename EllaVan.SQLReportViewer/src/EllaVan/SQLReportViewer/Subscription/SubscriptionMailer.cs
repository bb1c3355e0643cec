/*
 * Adapts the mailer interface onto the subscription delivery helpers. SendSrsReports copies the
 * SMTP settings and mail parameters into the helper's own types, then hands them to a
 * SubscriptionDeliveryController. On the way it turns the provider into a product code and encodes
 * the managed object name. SendMail passes its arguments straight to MailController.
 */
using System.Collections.Generic;

using sessioninterfaces;

namespace EllaVan.SQLReportViewer.Subscription
{
    public class SubscriptionMailer : ISubscriptionMailer
    {
        public void SendSrsReports(EllaVanLib.ISMTPSettings serverParams, ISubscriptionMailParameters mailParameters, out string[] warnings)
        {
            // Arguments are positional, so their order must follow the SMTPSettings constructor.
            var mailSetting = new EllaVan.SubscriptionHelper.SMTPSettings(serverParams.SmtpServer, serverParams.SmtpPort, serverParams.SmtpUserFrom, serverParams.SmtpAuth, serverParams.SmtpUseSSL, serverParams.UseSSLImplicit, serverParams.SmtpUserName, serverParams.SmtpPass);
            var parameters = new EllaVan.SubscriptionHelper.SubscriptionDeliveryParameters(
                    mailParameters.ProductName,
                    Shared_Methods.GetProviderProductCode(mailParameters.Provider),
                    Shared_Methods.ConvertNormalToEncodedManObjName(mailParameters.ManagedObjectName),
                    mailParameters.SubscriptionFilePath,
                    mailParameters.Sender,
                    mailParameters.Header,
                    mailParameters.Footer);
            var helper = new SubscriptionDeliveryController();
            // The warnings out parameter is assigned only by this call, which passes back the
            // controller's warnings.
            helper.DeliverySubscriptions(mailSetting, parameters, out warnings);
        }

        public void SendMail(EllaVanLib.ISMTPSettings serverParams, string sender, string body, string subject, List<string> recipients, List<string> attachments)
        {
            MailController.SendMail(serverParams, sender, body, subject, recipients, attachments);
        }
    }
}
