/*
 * Declares reporting database settings: an enabled flag, SQL Server instance and database names, a
 * Windows authentication flag, and a user name with a SecureString password.
 */
namespace Ellavan.Spa.Common.Sit.Deprecated.Configuration.Interfaces
{
    using System.Security;

    public interface IReportingSettings
    {
        bool Enabled { get; }

        bool WindowsAuthentication { get; }

        string Database { get; }

        string SqlServerInstance { get; }

        string UserName { get; }

        SecureString Password { get; }
    }
}
