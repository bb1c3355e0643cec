// The other half of SecureStringServices, missing from the tree: the conversion its comparison
// calls, taken from Ellavan.Common.Services (054), which holds the same one.
using System.Security;

namespace Ellavan.Common.AzureApiHelper
{
    public static partial class SecureStringServices
    {
        public static string SecureStringToString(SecureString value)
        {
            return Ellavan.Common.Services.Security.SecureStringServices.SecureStringToString(value);
        }
    }
}
