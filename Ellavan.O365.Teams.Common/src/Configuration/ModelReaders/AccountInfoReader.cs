/*
 * Builds AccountInfo and AppAccountInfo from configuration nodes, turning the stored plain-text
 * password or secret into a SecureString. Any exception during the reads is wrapped in
 * ConfigurationReadException, with the original as the inner exception and no plan name.
 */
using Ellavan.AuditCore;
using Ellavan.O365.Teams.Common.Configuration.Model;
using Ellavan.O365.Teams.Common.Utils;
using Ellavan.O365.Teams.Common.Utils.Extensions;

namespace Ellavan.O365.Teams.Common.Configuration.ModelReaders
{
    public static class AccountInfoReader
    { 
        /// <summary>
        /// Reads the user name and password attributes. A failure in either attribute read or in
        /// the SecureString conversion aborts the whole object.
        /// </summary>
        internal static AccountInfo Read(IACNode accountNode)
        {
            try
            {

                return new AccountInfo
                {
                    UserName = accountNode.GetStringAttribute(ConfigurationFields.AccountUserName),
                    Password = SecureHelper.ConvertToSecureString(accountNode.GetStringAttribute(ConfigurationFields.AccountPassword))
                };
            }
            catch (System.Exception ex)
            {
                throw new ConfigurationReadException("Reading node failed", ex);
            }
        }

        /// <summary>
        /// Follows the same pattern for the app ID and secret; the message differs so the two
        /// failures can be told apart.
        /// </summary>
        internal static AppAccountInfo ReadApp(IACNode appAccountNode)
        {
            try
            {
                
                return new AppAccountInfo
                {
                    AppID = appAccountNode.GetStringAttribute(ConfigurationFields.AccountAppID),
                    AppSecret = SecureHelper.ConvertToSecureString(appAccountNode.GetStringAttribute(ConfigurationFields.AccountAppSecret))
                };
            }
            catch (System.Exception ex)
            {
                throw new ConfigurationReadException("Reading App node failed", ex);
            }

        }
    }
}
