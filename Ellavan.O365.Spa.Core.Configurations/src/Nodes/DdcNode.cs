/*
 * Keys for the DDC node tree: a settings node with a search switch, and an endpoint node with user
 * name and host keys.
 */
namespace Ellavan.O365.Spa.Core.Configurations.Interfaces.Nodes
{
    public static class DdcNode
    {
        public static readonly string Name = "SPAONLINEDdc";

        public static class DdcSettingsNode
        {
            public static readonly string Name = "DDCSettings";
            public static readonly string EnabledForSearch = "EnabledForSearch";
        }

        public static class EndpointSettingsNode
        {
            /// <summary>
            /// The endpoint key "DdcEndpoint_Settings" differs from the class name.
            /// </summary>
            public static readonly string Name = "DdcEndpoint_Settings";

            public static readonly string UserName = "UserName";

            public static readonly string Host = "Host";
        }
    }
}
