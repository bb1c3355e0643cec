/*
 * Contract checking a server connection with credentials; completelyValid is reported apart from
 * the return value.
 */
using System.Security;

namespace Ellavan.ADA.Common.ActiveDirectoryServices
{
    public interface IConnectionObjectValidator
    {
        bool ValidateConnection(string serverFQDN, string userName, SecureString userPwd, out bool completelyValid);
    }
}
