/*
 * Adds TLS flags to the process-wide ServicePointManager.SecurityProtocol setting and keeps the
 * flags already enabled.
 */
using System.Net;

namespace Ellavan.CommonAPI.Common
{
    public static class ServicePointManagerHelper
    {
        public static void SetSecurityProtocol(int mask)
        {
            // The bitwise OR only adds bits, so no protocol that was already enabled is removed.
            ServicePointManager.SecurityProtocol = (SecurityProtocolType)((int)ServicePointManager.SecurityProtocol | mask);
        }

        public static bool TrySetSecurityProtocol(int mask)
        {
            try
            {
                SetSecurityProtocol(mask);
            }
            catch
            {
                // Any exception from the setter is swallowed and reported only as false.
                return false;
            }

            return true;
        }

        public static void SetSecurityProtocolTls12()
        {
            // Adds both Tls12 and Tls11 and discards the success result.
            TrySetSecurityProtocol((int)(SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11));
        } 
    }
}
