/*
 * Pairs an application id with its secret, held as a SecureString.
 */
using System.Security;

namespace Ellavan.AuditCoreHelpers.ConfigurationDataModel
{
    public class AppAccountInfo
    {
        public string AppId { get; set; }

        public SecureString AppSecret { get; set; }
    }
}
