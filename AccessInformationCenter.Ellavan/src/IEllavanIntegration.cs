/*
 * COM-visible contract that clients use to read the install version and database connection. The
 * implementation returns null from either method on failure.
 */
using System.Runtime.InteropServices;

namespace AccessInformationCenter.Ellavan
{
    [Guid("bb30697e-ede3-4d47-9020-c114ef6133e7")]
    [ComVisible(true)]
    public interface IEllavanIntegration
    {
        string GetVersion();

        IEllavanDatabaseSettings GetDatabaseConnection();
    }
}
