// Missing from the tree, written from its callers (the O365 programs 104, 107, 112, 116 call
// ServicePointManager.ServicePointManagerHelper.SetSecurityProtocolTls12() with Ellavan.Common.Services
// imported, 116 as Ellavan.Common.Services.ServicePointManager.ServicePointManagerHelper).
using System.Net;

namespace Ellavan.Common.Services
{
    public static class ServicePointManager
    {
        public static class ServicePointManagerHelper
        {
            /// <summary>
            /// Adds TLS 1.2 to the protocols already enabled for this process; a runtime that refuses
            /// the setting leaves it as it was.
            /// </summary>
            public static void SetSecurityProtocolTls12()
            {
                try
                {
                    global::System.Net.ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                }
                catch (System.NotSupportedException)
                {
                }
            }
        }
    }
}
