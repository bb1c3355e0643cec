// The host's string resources (Ellavan.Spa.Web.SpaOnlineHost.Resources.HostStrings), missing from the
// tree: the two strings its callers read, in the generated form, over HostStrings.resx beside it.
namespace Ellavan.Spa.Web.SpaOnlineHost.Resources
{
    using System.Globalization;
    using System.Resources;

    internal static class HostStrings
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Ellavan.Spa.Web.SpaOnlineHost.Resources.HostStrings", typeof(HostStrings).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        /// <summary>Security protocol {0} is not supported (format argument: the protocol value).</summary>
        internal static string NotSupportedSecurityProtocolErrorMessage => ResourceManager.GetString("NotSupportedSecurityProtocolErrorMessage", Culture);

        internal static string UnexpectedError => ResourceManager.GetString("UnexpectedError", Culture);
    }
}
