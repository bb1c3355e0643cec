// The rest of 158's partial SecuredAccount, missing from the tree, written from SecuredAccount.cs.
namespace Ellavan.UAVR.ConfigServer
{
    public partial class SecuredAccount
    {
        /// <summary>Heads an encrypted password protected for the current user (one character).</summary>
        private const string PasswordConverterPrefix = "#";

        /// <summary>For XmlSerializer (175 keeps accounts in its registry file: AccountName, EncryptedPassword).</summary>
        public SecuredAccount()
        {
        }
    }
}
