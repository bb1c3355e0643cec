/*
 * Declares an account pair: a user name and a password held as SecureString.
 */
namespace Ellavan.Spa.Common.Sit.Deprecated.Configuration.Interfaces
{
    using System.Security;

    public interface IAccountInfo
    {
        string UserName { get; }

        SecureString Password { get; }
    }
}
