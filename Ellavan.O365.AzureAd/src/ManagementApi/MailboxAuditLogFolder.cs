/*
 * Pairs an audit log folder identifier with its path, both kept as plain strings.
 */
namespace Ellavan.O365.AzureAd.ManagementApi
{
    public class MailboxAuditLogFolder
    {
        private string _id;
        private string _path;

        /// <summary>
        /// Leaves both values null, for callers that set the properties afterwards.
        /// </summary>
        public MailboxAuditLogFolder()
        {
        }

        public MailboxAuditLogFolder(string id, string path)
        {
            Id = id;
            Path = path;
        }

        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }
    }
}
