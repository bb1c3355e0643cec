// Part of EllaVan.CommonHelper, missing from the tree and written from its callers (031); the same
// job as Ellavan.CommonAPI.Common.ServicePointManagerHelper (071).
using System.Net;

namespace EllaVan.CommonHelper.ServicePointManager
{
    public static class ServicePointManagerHelper
    {
        /// <summary>
        /// Adds TLS 1.1 and 1.2 to the protocols already enabled for this process; a runtime that
        /// refuses the setting leaves it as it was.
        /// </summary>
        public static void SetSecurityProtocolTls12()
        {
            try
            {
                global::System.Net.ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11;
            }
            catch (System.NotSupportedException)
            {
            }
        }
    }
}
