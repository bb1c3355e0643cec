// Part of EllaVan.SubscriptionHelper, missing from the tree and written from its callers (156
// SubscriptionMailer, SubscriptionDeliveryController, MailController, ReportStructureValidator): the
// settings a subscription delivery is given, the delivery's contract, and the upload's "items counted"
// notification.
namespace EllaVan.SubscriptionHelper
{
    /// <summary>The SMTP server a delivery sends through.</summary>
    public class SMTPSettings
    {
        public SMTPSettings(string server, int port, string senderAddress, bool useAuthentication, bool useSSL, bool useSSLImplicit, string userName, string password)
        {
            Server = server;
            Port = port;
            SenderAddress = senderAddress;
            UseAuthentication = useAuthentication;
            UseSSL = useSSL;
            UseSSLImplicit = useSSLImplicit;
            UserName = userName;
            Password = password;
        }

        public string Server { get; private set; }
        public int Port { get; private set; }
        public string SenderAddress { get; private set; }
        public bool UseAuthentication { get; private set; }
        public bool UseSSL { get; private set; }
        public bool UseSSLImplicit { get; private set; }
        public string UserName { get; private set; }
        public string Password { get; private set; }
    }

    /// <summary>What a delivery run is about: the product, provider, managed object, subscription file and mail texts.</summary>
    public class SubscriptionDeliveryParameters
    {
        public SubscriptionDeliveryParameters(string productDisplayName, string providerName, string managedObjectName, string subscriptionFilePath, string sender, string header, string footer)
        {
            ProductDisplayName = productDisplayName;
            ProviderName = providerName;
            ManagedObjectName = managedObjectName;
            SubscriptionFilePath = subscriptionFilePath;
            Sender = sender;
            Header = header;
            Footer = footer;
        }

        public string ProductDisplayName { get; private set; }
        public string ProviderName { get; private set; }
        public string ManagedObjectName { get; private set; }
        public string SubscriptionFilePath { get; private set; }
        public string Sender { get; private set; }
        public string Header { get; private set; }
        public string Footer { get; private set; }
    }

    /// <summary>Delivers the due subscriptions of a subscription file by mail.</summary>
    public interface ISubscriptionDeliveryController
    {
        void DeliverySubscriptions(SMTPSettings smtpSettings, SubscriptionDeliveryParameters deliveryParameters, out string[] warnings);
    }

    /// <summary>Raised once the items to upload are counted.</summary>
    public delegate void IndexedItemsHandler(object sender, int count);
}
