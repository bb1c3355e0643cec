// The rest of the generated StringResources (its .resx and these entries are missing from the tree):
// the names that MonitoredComputers and MailSender read, in StringResources.resx.
namespace UAVRServer
{
    internal partial class StringResources
    {
        internal static string FailGetAuditedComputersListUsingAcc => ResourceManager.GetString("FailGetAuditedComputersListUsingAcc", resourceCulture);

        internal static string EmailSendingOptionsDefaultSubject => ResourceManager.GetString("EmailSendingOptionsDefaultSubject", resourceCulture);

        internal static string EmailSendingOptionsFreeLickeySubject => ResourceManager.GetString("EmailSendingOptionsFreeLickeySubject", resourceCulture);
    }
}
